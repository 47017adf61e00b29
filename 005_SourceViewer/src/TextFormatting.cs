using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace MiveVo
{
    /// <summary>
    /// Font settings of the overlay text drawn with a TextFormatter
    /// </summary>
    internal class FontRendering
    {
        public double FontSize { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
        public Brush TextColor { get; set; }
        public Typeface Typeface { get; set; }

        public FontRendering(double emSize, TextAlignment alignment, TextDecorationCollection decorations, Brush textColor, Typeface face)
        {
            FontSize = emSize;
            TextAlignment = alignment;
            TextDecorations = decorations;
            TextColor = textColor;
            Typeface = face;
        }
    }

    /// <summary>
    /// Run properties taken from a FontRendering
    /// </summary>
    internal class GenericTextRunProperties : TextRunProperties
    {
        private readonly FontRendering fontRendering;

        public GenericTextRunProperties(FontRendering rendering, double pixelsPerDip)
        {
            fontRendering = rendering;
            PixelsPerDip = pixelsPerDip;
        }

        public override Typeface Typeface => fontRendering.Typeface;
        public override double FontRenderingEmSize => fontRendering.FontSize;
        public override double FontHintingEmSize => fontRendering.FontSize;
        public override TextDecorationCollection TextDecorations => fontRendering.TextDecorations;
        public override Brush ForegroundBrush => fontRendering.TextColor;
        public override Brush BackgroundBrush => null;
        public override CultureInfo CultureInfo => CultureInfo.CurrentUICulture;
        public override TextEffectCollection TextEffects => null;
    }

    /// <summary>
    /// Text source of one string in one FontRendering
    /// </summary>
    internal class CustomTextSource : TextSource
    {
        public string Text { get; set; } = string.Empty;
        public FontRendering FontRendering { get; set; }

        public CustomTextSource(double pixelsPerDip)
        {
            PixelsPerDip = pixelsPerDip;
        }

        public override TextRun GetTextRun(int textSourceCharacterIndex)
        {
            if (textSourceCharacterIndex >= Text.Length)
            {
                return new TextEndOfParagraph(1);
            }
            return new TextCharacters(Text, textSourceCharacterIndex, Text.Length - textSourceCharacterIndex, new GenericTextRunProperties(FontRendering, PixelsPerDip));
        }

        public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
        {
            CharacterBufferRange range = new CharacterBufferRange(Text, 0, System.Math.Min(textSourceCharacterIndexLimit, Text.Length));
            return new TextSpan<CultureSpecificCharacterBufferRange>(range.Length, new CultureSpecificCharacterBufferRange(CultureInfo.CurrentUICulture, range));
        }

        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
        {
            return textSourceCharacterIndex;
        }
    }

    /// <summary>
    /// Wrapping paragraph in the alignment of a FontRendering
    /// </summary>
    internal class GenericTextParagraphProperties : TextParagraphProperties
    {
        private readonly TextRunProperties defaultTextRunProperties;
        private readonly TextAlignment textAlignment;

        public GenericTextParagraphProperties(FontRendering rendering, double pixelsPerDip)
        {
            defaultTextRunProperties = new GenericTextRunProperties(rendering, pixelsPerDip);
            textAlignment = rendering.TextAlignment;
        }

        public override FlowDirection FlowDirection => FlowDirection.LeftToRight;
        public override TextAlignment TextAlignment => textAlignment;
        public override double LineHeight => 0;
        public override bool FirstLineInParagraph => false;
        public override TextRunProperties DefaultTextRunProperties => defaultTextRunProperties;
        public override TextWrapping TextWrapping => TextWrapping.Wrap;
        public override TextMarkerProperties TextMarkerProperties => null;
        public override double Indent => 0;
    }
}
