// Stand-in for ArcGIS Engine's symbols (ESRI.ArcGIS.Display, ESRI.ArcGIS.Analyst3D) and for the
// stdole font type: they only hold the values they are given.
using ESRI.ArcGIS.Display;

namespace ESRI.ArcGIS.Display
{
    public interface IColor { }

    public class RgbColorClass : IColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
    }

    public interface ISymbol { }

    public interface ICharacterMarkerSymbol : ISymbol { }

    public class CharacterMarkerSymbolClass : ICharacterMarkerSymbol
    {
        public stdole.IFontDisp Font { get; set; }
        public IColor Color { get; set; }
        public double Size { get; set; }
        public int CharacterIndex { get; set; }
    }
}

namespace ESRI.ArcGIS.Analyst3D
{
    public interface ICharacterMarker3DSymbol : ISymbol { }

    public class CharacterMarker3DSymbolClass : CharacterMarkerSymbolClass, ICharacterMarker3DSymbol { }

    public interface IScene
    {
        Carto.ILayer ActiveGraphicsLayer { get; set; }
    }
}

namespace stdole
{
    public interface IFontDisp { }

    /// <summary>
    /// Empty here, unlike stdole's StdFont, which carries a font's Name, Size, Bold and Italic
    /// settings.
    /// </summary>
    public class StdFontClass : IFontDisp { }
}
