namespace libCUrlSharp.Wrapper.EasyInterface
{
    /// <summary>
    /// receives the running count of bytes written to the download file
    /// </summary>
    public delegate void downloadedSizeDelegate(long size);
}
