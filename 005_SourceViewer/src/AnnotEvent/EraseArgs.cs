/*
 * Carries the border color, fill color, thickness and opacity of an erase operation; they are
 * updated one attribute at a time and read back as an attribute dictionary.
 */
#region Using Directives

using System;

using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;

#endregion

namespace MiveVo.AnnotEvent
{
    public class EraseArgs : AnnotHandlerEventArgs
    {

        /// <summary>
        /// Border color
        /// </summary>
        public Color UIBorderColor;
        public Color UIFillColor;
        public double Thickness;
        public double UIOpacity;
        public EraseArgs() : base()
        {
            EventType = AnnotArgsType.AnnotErase;
        }

        /// <summary>
        /// Only color, thickness, transparency and fill color are stored. Any other attribute is
        /// skipped but still added once to ChangedAttribList.
        /// </summary>
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    UIBorderColor = (Color)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    Thickness = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.Transparency:
                    UIOpacity = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.FillColor:
                    UIFillColor = (Color)updateData;
                    break;
                default:
                    break;
            }
            if (!ChangedAttribList.Contains(attrib)) ChangedAttribList.Add(attrib);
        }

        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // Transparency maps to UIOpacity, and this dictionary has no note text, lock or author
            // entries.
            return new Dictionary<AnnotAttrib, object>()
            {
                [AnnotAttrib.Color] = UIBorderColor,
                [AnnotAttrib.FillColor] = UIFillColor,
                [AnnotAttrib.Transparency] = UIOpacity,
                [AnnotAttrib.Thickness] = Thickness
            };
        }
    }
}
