using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CoverGrabber
{
    /// <summary>
    /// Exposed COM API to search, download images.
    /// </summary>
    [ComVisible(true)]
    [Guid("2A5311C9-8CA5-499d-B26C-9168835C1897")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAudioCDCoverSearch
    {
        /// <summary>
        /// Main function to start search request to google.
        /// It parses reply.
        /// </summary>
        /// <param name="Request">Request or title of CD</param>
        /// <param name="LinkCount">Number of images  (20 for default)</param>
        /// <returns>0 - Success, 1 - Exception caught</returns>
        [return:MarshalAsAttribute(UnmanagedType.I4)]
        int Search([MarshalAsAttribute(UnmanagedType.BStr)]string Request,
            [MarshalAsAttribute(UnmanagedType.I4)]int LinkCount);

        /// <summary>
        /// Main function to download cover.
        /// </summary>
        /// <param name="Size">Image file size in Kb. 100Kb - default</param>
        /// <returns>0 - Success, 1 - Exception caught</returns>
        [return:MarshalAsAttribute(UnmanagedType.I4)]
        int DownloadCover([MarshalAsAttribute(UnmanagedType.I4)]int Size);

        /// <summary>
        /// Saves thumbnail to file.
        /// </summary>
        /// <param name="FileName">File name.</param>
        /// <returns>Returns 0 if Success.</returns>
        [return:MarshalAsAttribute(UnmanagedType.I4)]
        int SaveThumbnail([MarshalAsAttribute(UnmanagedType.BStr)]string FileName);

        /// <summary>
        /// Saves downloaded image to file.
        /// </summary>
        /// <param name="FileName">File name.</param>
        /// <returns>Returns 0 if Success.</returns>
        [return:MarshalAsAttribute(UnmanagedType.I4)]
        int SaveCover([MarshalAsAttribute(UnmanagedType.BStr)]string FileName);

        /// <summary>
        /// Retrieves thumbnail image.
        /// </summary>
        /// <param name="pArray">Returns image in byte stream.</param>
        /// <returns>Returns 0 if Success.</returns>
        [return:MarshalAsAttribute(UnmanagedType.I4)]
        int GetThumbnail
            ([MarshalAsAttribute(UnmanagedType.SafeArray, 
                SafeArraySubType=VarEnum.VT_UI1)] out byte[] pArray);

        /// <summary>
        /// Retrieves downloaded image
        /// </summary>
        /// <param name="pArray">Returns byte stream.</param>
        /// <returns>Returns 0 if Success.</returns>
        [return:MarshalAsAttribute(UnmanagedType.I4)]
        int GetCover([MarshalAsAttribute(UnmanagedType.SafeArray, 
            SafeArraySubType = VarEnum.VT_UI1)] out byte[] pArray);

        /// <summary>
        /// Retrieves request progress.
        /// </summary>
        /// <param name="percent">Returns percents (-1 means 100%)</param>
        void GetRequestProgress
            ([MarshalAsAttribute(UnmanagedType.I4)] out int percent);

        /// <summary>
        /// Retrieves downloading progress.
        /// </summary>
        /// <param name="percent">Returns percents (-1 means 100%)</param>
        void GetDownloadingProgress
            ([MarshalAsAttribute(UnmanagedType.I4)] out int percent);

        /// <summary>
        /// Stops downloading a cover immediately.
        /// </summary>
        void Cancel();
    }
}
