/*
 * Parses a style string for rgb() values of "background-color" and "color" into Xamarin.Forms
 * colors and hands them to a decorated element. The public constructor parses once. MakeNew
 * creates a decorator at another row and column that shares the same color dictionary instance, so
 * parsed colors are reused without parsing again. SetDecoration passes that dictionary to the
 * target's ApplyStyle.
 */
using System;
using System.Collections.Generic;
using ValsaNix.ViewModels.Adhoc;
using Xamarin.Forms;
using System.Linq;
using Splat;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class StyleDecorator : IDecorator, IEnableLogger
    {
        private const string BackgroundColor = "background-color";
        private const string Color = "color";
        private readonly Dictionary<StyleType, Color> styleDict = new Dictionary<StyleType, Color>();

        /// <summary>
        /// True for any non-empty style string, even when parsing finds no color or fails.
        /// </summary>
        public bool HasValue { get; private set; } = false;

        public StyleDecorator(string style, CellType cellType, int row, int column)
        {
            if (!string.IsNullOrEmpty(style))
            {
                HasValue = true;
                GetTheStyles(style);
            }
            CellType = cellType;
            Row = row;
            Column = column;
        }

        private StyleDecorator(Dictionary<StyleType, Color> styleDict,
                              CellType cellType, bool hasValue, int row, int column)
        {
            this.styleDict = styleDict;
            CellType = cellType;
            HasValue = hasValue;
            Row = row;
            Column = column;
        }

        public CellType CellType { get; private set; }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public IDecorator MakeNew(int row, int column)
        => new StyleDecorator(styleDict, CellType, HasValue, row, column);

        public void SetDecoration(IDecorated decorated)
        => decorated.ApplyStyle(styleDict);

        /// <summary>
        /// Parse errors are logged and swallowed; colors stored before the failure stay in the
        /// dictionary.
        /// </summary>
        private void GetTheStyles(string style)
        {
            try
            {
                TryGetTheStyles(style);
            }
            catch (Exception ex)
            {
                this.Log().Info("Get the styles fails: ", ex.Message);
            }
        }

        private void TryGetTheStyles(string style)
        {
            var rawStyle = new List<string>(style.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries));
            int lastIndex = 0;
            for (int i = 0; i < rawStyle.Count; i++)
            {
                string item = rawStyle[i];
                // Checked before Color because a "background-color" token also contains "color";
                // lastIndex moves the search forward so each match reads the next rgb group.
                if (item.Contains(BackgroundColor))
                {
                    lastIndex = GetTheColor(style, BackgroundColor, lastIndex,
                                            StyleType.BackgroundColor);
                }
                else if (item.Contains(Color))
                {
                    lastIndex = GetTheColor(style, Color, lastIndex, StyleType.Color);
                }
            }
        }

        /// <summary>
        /// Reads the text from subText up to the next ")", keeps what follows "(", and splits it on
        /// commas. E.g. "background-color: rgb(255,0,0); color: rgb(0,0,255);" with lastIndex 0
        /// gives "255,0,0", stores red, and returns 31, two past the ")" at 29 within the searched
        /// substring.
        /// </summary>
        private int GetTheColor(string mainText, string subText, int lastIndex,
                                StyleType styleType)
        {
            string subStyle = mainText.Substring(lastIndex);
            int start = subStyle.IndexOf(subText);
            int index = subStyle.IndexOf(")", start);
            // The length passed runs from subText up to the ")" that follows it.
            subStyle = subStyle.Substring(start, index - start);
            subStyle = subStyle.Substring(subStyle.IndexOf("(") + 1);
            subStyle = subStyle.Replace(")", string.Empty).Replace(";", string.Empty);
            var rgbStyle = new List<string>(subStyle.Split(new string[] { "," },
                                                           StringSplitOptions.RemoveEmptyEntries));
            // Any count other than exactly three components stores nothing, but the returned index
            // still advances.
            if (rgbStyle.Count == 3)
            {
                double red = Convert.ToDouble(rgbStyle[0]);
                double green = Convert.ToDouble(rgbStyle[1]);
                double blue = Convert.ToDouble(rgbStyle[2]);
                // Components are scaled from 0–255 to the 0–1 range that Color takes, so 255
                // becomes 1.0.
                var color = new Color(red / 255, green / 255, blue / 255);
                styleDict[styleType] = color;
            }
            return index + 2;
        }

    }
}
