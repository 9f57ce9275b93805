/*
 * Root of the image list reply; Images stays null when the reply lacks that key.
 */
using System.Collections.Generic;

namespace LibEvremex.McuBoot.Model
{
    public class ImageListResponse
    {
        public IList < ImageDataModel > Images { get; set; }
    }
}
