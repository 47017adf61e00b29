/*
 * Stores default annotation styles keyed by tool type and an optional save key, in a list that
 * lets callers look up or replace the default for a tool. The stamp classes are plain data records
 * with no behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using MiveVo;
using MiveVo.AnnotEvent;

namespace PDFSettings
{
    public class CustomStampList: List<StampAnnote>
    {
    
    }

    public class StampAnnote
    {
        public String StampText;
        public String StampTextDate;
        public int ImageWidth;
        public int ImageHeight;

        public int StampWidth;

        public int StampHeight;

        public String ImagePath;

        public String SourcePath;
        public StampType Type;

        public TextStampSharp TextSharp;

        public TextStampColor TextColor;

        public String ImageType;


    }
    public class DefaultAnnotProperty
    {

        public AnnotArgsType AnnotToolType;

        public Color ForgoundColor;
        public Color BackgroundColor;

        public Color BorderColor;

        public double Opacity;
        public double Thickness;

        public double FontSize;

        public FontStyle FontStyle;

        public String FontFamily = string.Empty;

        public FontWeight FontWeight;

        public TextAlignment TextAlign;

        public string NoteText = string.Empty;

        public string SaveKey;

        public C_LINE_TYPE HeadLineType;

        public C_LINE_TYPE TailLineType;

        public List<double> DashArray;


    }

    public class DefaultAnnotProperties : List<DefaultAnnotProperty>
    {

        /// <summary>
        /// Returns the first entry with this tool type regardless of its save key, or null when
        /// none matches.
        /// </summary>
        public DefaultAnnotProperty GetAnnotProperty(AnnotArgsType annotToolType)
        {
            return this.AsEnumerable().Where(x => x.AnnotToolType == annotToolType).FirstOrDefault()??null;
        }

        public DefaultAnnotProperty GetAnnotProperty(AnnotArgsType annotToolType, string saveKey)
        {
            // Save keys compare by string equality, so a null key matches only entries whose key
            // is also null.
            return this.AsEnumerable().Where(x => x.AnnotToolType == annotToolType && x.SaveKey == saveKey).FirstOrDefault() ?? null;
        }

        /// <summary>
        /// Replaces rather than duplicates. With a non-empty save key, only entries with the same
        /// tool type and key are removed; with a null or empty key, every entry of that tool type
        /// is removed, keyed ones included. The new entry is then appended at the end.
        /// </summary>
        public void SetAnnotProperty(DefaultAnnotProperty annotProperty)
        {
            DefaultAnnotProperty[] removeArray = new DefaultAnnotProperty[] { };
            if (annotProperty.SaveKey != null && annotProperty.SaveKey != String.Empty)
            {
                removeArray = this.AsEnumerable().Where(x => x.AnnotToolType == annotProperty.AnnotToolType && x.SaveKey == annotProperty.SaveKey).ToArray();
            }
            else
            {
                removeArray = this.AsEnumerable().Where(x => x.AnnotToolType == annotProperty.AnnotToolType).ToArray();
            }
            // The matches are copied to an array first because removing from the list while
            // enumerating it would throw.
            foreach (var removeItem in removeArray)
            {
                this.Remove(removeItem);
            }

            this.Add(annotProperty);
        }

    



    }
}
