using NatCamU.Core.Utilities;
using System;

namespace NatCamU.Extended
{
    /// <summary>
    /// Save mode for photos and recordings.
    /// </summary>
    [ExtDoc(119)]
    [Flags]
    public enum SaveMode : byte
    {
        /// <summary>
        /// Save photos and recordings to the application's documents directory.
        /// </summary>
        [ExtDoc(120)]
        SaveToAppDocuments = 0b00000001,
        /// <summary>
        /// Save photos and recordings to the system shared camera gallery.
        /// </summary>
        [ExtDoc(121)]
        SaveToPhotoGallery = 0b00000010,
        /// <summary>
        /// Save photos and recordings to the system shared camera roll album.
        /// </summary>
        [ExtDoc(122)]
        SaveToPhotoAlbum = 0b00000100
    }
}
