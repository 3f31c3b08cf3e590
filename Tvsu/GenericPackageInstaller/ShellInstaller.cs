/*
 * Installs an update by running its command through the Windows service after checking the
 * signature of the file to be run. Without an extract command the install executable is checked.
 * With one, the extraction directory is first rewritten to %PACKAGEPATH% across the package's
 * commands, and then the extractor is checked. A failed check records the update id and reports
 * code 1000. The run's code is then judged against accepted codes or failure bit masks, and
 * progress ends at 100 on every exit.
 */
using System;
using System.Collections;
using Tvsu.Beans;
using Tvt.Util;
using Tvsu.Environment;
using Tvt.Util.Log;
using Evritra.CertificateValidation;

namespace Tvsu.GenericPackageInstaller{
	public class ShellInstaller : GenericPackageInstaller {
		/// <summary>
		/// int.MinValue marks "never ran"; an install that fails before a return code is obtained
		/// returns false without judging it.
		/// </summary>
		int output = int.MinValue;

		public ShellInstaller(Update update): base (update){ 
		}

		/// <summary>
		/// iReturnCode gets the raw shell code or 1000, and it keeps its incoming value if an
		/// exception ends the attempt.
		/// </summary>
		public override bool InstallUpdate(ref int iReturnCode) {
			InstallCommands installCommand = null;
			string returnMessage = "";
			bool execOk = false;
			int i = 0;
			
			try {
				// OBTAIN INSTALL INFO 
				installCommand = update.GetInstallCommands;
				
				if (installCommand.ExtractCommand == null || installCommand.ExtractCommand.Length == 0) {
					// GetCmdArgs fills the cmd and args fields by ref, and cmd is both the file
					// checked here and the program run later.
					GetCmdArgs(PathExpander.getExpandedPath(installCommand.InstallCommand, true), ref cmd, ref args);

					TrustStatus packageStatus = FileValidator.GetTrustStatus(cmd);
					// Any TrustStatus other than 0 fails, and the id is added only once.
					if (packageStatus != 0)
					{
						if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
						{
							EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
						}
						iReturnCode = 1000;  // use 1000 as the code for signature fail
						this.logger.Logger.Log(Level.SEVERE, "Package Signature Verification Failed, ID:" + update.Id);
						return false;
					}
				}
				else
				{
                    if (!update.Package.ExtractCommand.Command.Contains("%PACKAGEPATH%"))
                    {
						// change the extract directory to /DIR=%PACKAGEPATH%
						string extractdir = update.Package.ExtractCommand.Command;

						// Skips the five characters of "/DIR=" and cuts at the next space, so
						// "/DIR=C:\tmp\pkg /S" gives "C:\tmp\pkg".
						extractdir = extractdir.Substring(extractdir.IndexOf("/DIR") + 5);

						if (extractdir.Contains(" "))
						{
							extractdir = extractdir.Substring(0, extractdir.IndexOf(" "));
						}						
						update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(extractdir, "%PACKAGEPATH%");

						if (installCommand.InstallCommand != null) {
							update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(extractdir, "%PACKAGEPATH%");
						}

						if (installCommand.InfFile != null) {
							update.Package.Install.INFCmd[0].INFfile = update.Package.Install.INFCmd[0].INFfile.Replace(extractdir, "%PACKAGEPATH%");
						}

						if (update.Package.ManualInstall != null)
						{
							update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(extractdir, "%PACKAGEPATH%");
						}

						// after replace the %PACKAGEPATH% tag, get the install command again
						installCommand = update.GetInstallCommands;
					}
				
					// build string 
					GetCmdArgs(PathExpander.getExpandedPath(installCommand.InstallCommand, true), ref cmd, ref args);

					// Cuts the extract command just after its first ".exe", found
					// case-insensitively, so "C:\d\pkg.EXE /DIR=x" checks "C:\d\pkg.EXE".
					TrustStatus extractStatus = FileValidator.GetTrustStatus(installCommand.ExtractCommand.Substring(0, installCommand.ExtractCommand.ToLower().IndexOf(".exe") + 4));
					if (extractStatus != 0)
					{
						if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
						{
							EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
						}
						iReturnCode = 1000;  // use 1000 as the code for signature fail
						this.logger.Logger.Log(Level.SEVERE, "Package Signature Verification Failed, ID:" + update.Id);
						return false;
					}
				}

				// EXTRACT
				if (update.RepositoryType != RepositoryTypes.PRELOAD) {
					ExtractFiles(installCommand.ExtractCommand);
				}

					progress = 75;

					// A missing cmd is only recorded in returnMessage, and the run still goes
					// ahead.
					if(!FileExist(cmd)) {
						returnMessage = FILE_NOT_FOUND;
					}

					logger.Logger.Log(Level.INFO, 
						string.Format("Update {0} is being install using Windows Service", update.Title)
					);

					//extend service - same features as OndemandScanner
					if (update.RepositoryType == RepositoryTypes.PRELOAD) {
						output = Tvsu.Engine.WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd, args);
					} else {
						output = Tvsu.Engine.WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd, args);
					}

					iReturnCode = output;

			} catch (Exception ){
				logger.Logger.Log(Level.WARNING, 
					string.Format ("An error ocurred trying to install {0} update", update.Title)
				);
				return false;
			} finally {
				progress = 100;
			}

			 // execOk becomes true only if output matches a parsed code; for example, codes {0,
			 // 3010} accept 3010.
			 if (installCommand.ReturnType == ReturnCodeType.SUCCESS_RC) {
				if(!StringUtilities.ValidateReturnCode(installCommand.RC)){
					execOk = false;
					logger.Logger.Log(Level.INFO, 
						"Error format of return codes"
					);
				}else{
					long[] tmpRCs = StringUtilities.ExtractDataFromRCString(installCommand.RC);
					
					for(i = 0;i < tmpRCs.Length; i++) {
						if(tmpRCs[i] == output) {
							execOk = true;
							break;
						}
					}
					logger.Logger.Log(Level.INFO,
						"Expected return code: " + installCommand.RC + ", Installation return code: "+ output
					);
				}
			} else if (installCommand.ReturnType == ReturnCodeType.FAILURE_RC) {
				if(!StringUtilities.ValidateRCfailure(installCommand.RCfailure)){
					execOk = false;
					logger.Logger.Log(Level.INFO, 
						"Error format of failure return codes"
					);
				} else {
					long tmpNum = 0;
					long [] tmpRCs = StringUtilities.ExtractDataFromRCFailureString(installCommand.RCfailure);
					
					for(i = 0;i < tmpRCs.Length; i++) {
						tmpNum = (tmpRCs[i] & output);
						if(tmpNum == 0) {
							execOk = true;
						} else {
							execOk = false;
							string strTmpNum = Convert.ToString(tmpNum, 2);
							ArrayList firstbitArray = new ArrayList();

							// Collects 1-based positions of set bits from the lowest, so tmpNum 4
							// ("100") gives position 3.
							for(i = strTmpNum.Length; i > 0; i--) {
								if((strTmpNum.Substring(i-1,1)) == "1") {
									firstbitArray.Add(strTmpNum.Length+1-i);
								}
							}
							break;
						}
					}
					logger.Logger.Log(Level.INFO,
						"Expected failure return code: " + installCommand.RCfailure + ", Installation return code: "+ output
					);
				}
			}

			// Any other ReturnType leaves false.
			return execOk;
		}
	}
}
