/*
 * Describes a Windows platform as a CPU architecture, major and minor version, product type and
 * suite mask. The no-argument constructor reads these from the running machine through
 * OperatingSystemInfo and the Egather parser. The other constructor parses a string that starts
 * with "NT", such as "NTamd64.6.1". Parsing turns the text after "NT" into tokens where each field
 * is followed by a "." entry, then walks them with one enumerator, so fields come in order and can
 * be left off only from the right.
 */
using System;
using Tvt.Util;
using Tvsu.Egather;

namespace Tvsu.GenericPackageInstaller{
	public class SectionModel{

		private const string X86 = "x86";
		private const string IA64="ia64";
		private const string AMD64="amd64";
		private const string NT="NT";
		private const string X64 = "x64";

		/// <summary>
		/// -1 marks a field the decorated string did not give.
		/// </summary>
		private int majorVersion=-1;
		private int minorVersion=-1;
		private int productType=-1;
		private int suiteMask=-1;
		private string model="";
		/// <summary>
		/// Set from the string with its case kept, or to a lowercase constant when read from the
		/// machine.
		/// </summary>
		private string architecture="";

		public SectionModel(string model){
				this.model=model.Trim(); 
				splitDecoration();
		}

		/// <summary>
		/// Throws when the Egather parser is missing, reports an empty architecture, or reports an
		/// address width other than 32 or 64.
		/// </summary>
		public SectionModel(){
			minorVersion= OperatingSystemInfo.OSMinorVersion();
			majorVersion= OperatingSystemInfo.OSMajorVersion();
			suiteMask= OperatingSystemInfo.OSSuiteMask();
			productType= OperatingSystemInfo.OSProductType();

			Tvsu.Egather.EgatherParser egatherParser = Tvsu.Egather.EgatherManager.Egather;
			if(egatherParser!=null) {
				string arch = egatherParser.CPUArchitecture;
				string archWidth= egatherParser.CPUAddressWidth;
				
				if(arch==null||arch==""){ throw new Exception("Unknown architecture"); }
				if(archWidth==null||archWidth==""){ throw new Exception("Unknown cpu address width"); }
				
				// convert the architecture to lowercase to facilitate comparisons and
				// as a convention for later comparisons.
				string cpuarch = arch.ToLower();
				string cpuwidth = archWidth.ToLower();
				
				// A 32-bit width gives x86 whatever the architecture says. At 64 bits only "ipf"
				// maps to ia64, and any other architecture maps to amd64.
				if(cpuwidth.Equals("32")) { 
					architecture = X86;
				} else if(cpuwidth.Equals("64")) {
					if(cpuarch.Equals("ipf")) {
						architecture =IA64; 
					} else {
						architecture = AMD64;
					}
				} else {
					throw new Exception("Unknown CPU Address Width");
				}
			} else{
				throw new Exception("SectionModel: Tvsu.Egather.EgatherParser parser==null ");
			}			
		}

		public string Architecture{
			get{ return  architecture; }
		}

		public int MajorVersion{
			get{ return  majorVersion; }
		}

		public int MinorVersion{
			get{ return  minorVersion; }
		}

		public int ProductType{
			get{ return  productType; }
		}

		public int SuiteMask{
			get{ return  suiteMask; }
		}

		/// <summary>
		/// Product type and suite mask print in hex, so an unset -1 shows as ffffffff.
		/// </summary>
		public string toString(){
			return "Architecture: " + architecture + ", Major version: " + majorVersion + ", Minor version: " + minorVersion + 
				", Product type: " + productType.ToString("x") + ", Suite mask: " + suiteMask.ToString("x");
		}

		/// <summary>
		/// Returns each non-empty token followed by a copy of c, so even the last field is trailed
		/// by a separator. For example, "a..b" split on '.' yields "a", ".", ".", "b", ".", and the
		/// sixth slot stays null.
		/// </summary>
		public string[] StringTokenizer(string line,char c){

			// the C# version of StringTokenizer	
		
			char[] charSeparators = new char[] {c};
			string[] tokenRecords = line.Split(charSeparators);

			// Create a new array that contains the separators
			string[] newRecords = new string[2*tokenRecords.Length];
			int index = 0;
			foreach (string tokenRecord in tokenRecords) {

				if (tokenRecord != "") {
					newRecords[index++] = tokenRecord;
				}
				newRecords[index++] = c.ToString();       			
			}

			return newRecords;
		}



		/// <summary>
		/// Expects [architecture] . major . minor . product type . suite mask. For "NTamd64.6.1"
		/// the tokens amd64 . 6 . 1 . set architecture amd64, major 6 and minor 1, and parsing
		/// returns when the tokens run out before product type.
		/// </summary>
		private void splitDecoration(){
			try{

				//to ignore case, string must start with "nt"
				if(String.Compare(model.Substring(0,2),NT,true) !=0)
					{
						throw new Exception("The string does not starts with NT: " + model);

					}
				
				string productLine=model.Substring(2);
				
				if(productLine.Equals("")){
					return;
				}
				
				string part="";

				System.Collections.IEnumerator records = new System.Collections.ArrayList(StringTokenizer(productLine,'.')).GetEnumerator();

				if(records.MoveNext()){
					part = (string) records.Current;
				
					// A leading "." means no architecture, as in "NT.6.1", and the enumerator
					// already sits on that separator. The other branch moves onto its separator,
					// so both reach the next step on a ".".
					if(part.Equals(".")){
						architecture="";
					}else{
						architecture=part;
						//to ignore case
						if((String.Compare(architecture,X86,true)!=0)&&(String.Compare(architecture,IA64,true)!=0)&&(String.Compare(architecture,AMD64,true)!=0)){
							throw new Exception("Invalid architecture value: " + architecture + ", in :" + model);
						}
						if(records.MoveNext()){
							part = (string) records.Current;
						}else{
							return;
						}
					}
				}


				

				//now the first "."
				if(records.MoveNext()){
					part = (string) records.Current;
				}else{
					return;
				}

				//major product version
				if(!part.Equals(".")){
					try{
						majorVersion=int.Parse(part);
						if(records.MoveNext()){
							part = (string) records.Current;
						}else{
							return;
						}
					}catch(FormatException){
						throw new Exception("The major version is not a valid number in: " + model);
					}
				}

				//the separator "."
				if(records.MoveNext()){
					part= (string) records.Current;
				}else{
					return;
				}

				//minor product version
				if(!part.Equals(".")){
					try{
						minorVersion=int.Parse(part);
						if(records.MoveNext()){
							part = (string) records.Current;
						}else{
							return;
						}
					}catch(FormatException){
						throw new Exception("The minor version is not a valid number in: " + model);
					}
				}

				//the separator "."
				if(records.MoveNext()){
					part= (string) records.Current;
				}else{
					return;
				}

				//product type
				if(!part.Equals(".")){
					try{
						// Accepts decimal or a "0x" prefix in any case, so "0x10" gives 16 and
						// "10" gives 10.
						if(part.ToLower().StartsWith("0x")){
							productType=int.Parse(part.Substring(2),System.Globalization.NumberStyles.AllowHexSpecifier);
						}else{
							productType=int.Parse(part);
						}
						if(records.MoveNext()){
							part = (string) records.Current;
						}else{
							return;
						}
					}catch(FormatException){
						throw new Exception("The product type is not a valid number in: " + model);
					}
				}

				//suitemask
				if(part.Equals(".")){
					if(records.MoveNext()){
						part = (string) records.Current;

						try{
							if(part.ToLower().StartsWith("0x")){
									suiteMask = int.Parse(part.Substring(2),System.Globalization.NumberStyles.AllowHexSpecifier);
								}else{
									suiteMask = int.Parse(part);
								}
					
							if(records.MoveNext()){
								throw new Exception ("Unknown elements in: " + model);
							}
							return;
					
						}catch(FormatException){
							throw new Exception("The suite mask is not a valid number in: " + model);			
						}

					}else{
						throw new Exception("Exception, missing suite mask in: " + model);			
					}
				
				}
			

			}catch(Exception ){
			}
		}
        
	}
}
