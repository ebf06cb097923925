// Stand-in for the maker's file converter activity (CEActFileConverter): its settings types.
using CECommon.Structures;
using System.Collections.Generic;

namespace CEActFileConverter.Settings
{
    public class ConvertSettings
    {
        public List<SupportedFileFormats> SelectedFileFormats { get; set; } = [];
        public GeneralConvertSettings GeneralSettings { get; set; } = new();
    }

    public class GeneralConvertSettings
    {
        public ConversionFormats ConversionFormat { get; set; }
    }

    public enum ConversionFormats { Pdf, Tiff }
}
