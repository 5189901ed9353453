using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using System.Text.RegularExpressions;

namespace Snappy_Dresser
{
    /// <summary>
    /// Modal window that edits one colour value. That colour is written to a single apparel item or
    /// to a whole list only when the window closes.
    /// </summary>
    public class ColourUI : Window
    {
        protected static readonly Vector2 WinSize = new Vector2(320f, 340f);

        Apparel a;
        List<Apparel> a1;
        Color c;

        Texture2D colourPicker;
        Texture2D colourPresets;
        Texture2D ctex;

        public ColourUI(Apparel a)
        {
            ctex = new Texture2D(100, 20);
            colourPicker = ContentFinder<Texture2D>.Get("UI/Colourpicker_Texture");
            colourPresets = ContentFinder<Texture2D>.Get("UI/Presets");

            closeOnEscapeKey = true;
            this.doCloseButton = true;
            this.doCloseX = true;
            this.forcePause = true;

            this.a = a;
            this.c = a.DrawColor;

            this.a1 = null;

        }

        /// <summary>
        /// The starting colour is taken from the first item, or white when the list is empty.
        /// </summary>
        public ColourUI(List<Apparel> a1)
        {
            ctex = new Texture2D(100, 20);
            colourPicker = ContentFinder<Texture2D>.Get("UI/Colourpicker_Texture");
            colourPresets = ContentFinder<Texture2D>.Get("UI/Presets");

            closeOnEscapeKey = true;
            this.doCloseButton = true;
            this.doCloseX = true;
            this.forcePause = true;

            this.a = a1.FirstOrDefault();
            this.c = a == null ? Color.white : a.DrawColor;

            this.a1 = a1;

        }

        public override void DoWindowContents(Rect inRect)
        {

            float x = 0;
            float y = 0;
            Rect full = new Rect(x+10, y, 300, 20);
            GUI.Label(full, "Snappy.ChoiceColor".Translate());
            full = new Rect(x, y + 20, 300, 20);
            GUI.color = c;
            GUI.Box(full, ctex);

            GUI.color = Color.white;
            Rect colourpicker = new Rect(0, 41 + y, 200, 200);
            // RepeatButton returns true on every frame the mouse is held down, so dragging across
            // the texture keeps updating the colour.
            if (GUI.RepeatButton(colourpicker, colourPicker, GUI.skin.label))
            {
                Vector2 p = Event.current.mousePosition;
                var x1 = p.x - colourpicker.x;
                var y1 = p.y - colourpicker.y;

                // Converts from the 200-pixel rect to texture pixels. For example, with a
                // 400-pixel texture the ratio is 2, so a click at x=50 reads pixel 100.
                var ratx = (float)colourPicker.width / (float)(colourpicker.width + 0);
                var raty = (float)colourPicker.height / (float)(colourpicker.height + 0);

                var p1 = (int)((x1) * ratx);
                // GUI y grows downward while texture y grows upward, so the row is flipped. A
                // click at the top (y1=0) reads the top texture row.
                var p2 = (int)(((colourpicker.height) - (y1)) * raty);

                var cc = colourPicker.GetPixel(p1, p2);
                c = cc;
            }
            Rect colourpresets = new Rect(205, 41 + y, 100, 200);
            if (GUI.RepeatButton(colourpresets, colourPresets, GUI.skin.label))
            {
                Vector2 p = Event.current.mousePosition;
                var x1 = p.x - colourpresets.x;
                var y1 = p.y - colourpresets.y;
                var ratx = (float)colourPresets.width / (float)(colourpresets.width + 0);
                var raty = (float)colourPresets.height / (float)(colourpresets.height + 0);
                var p1 = (int)((x1) * ratx);
                var p2 = (int)(((colourpresets.height) - (y1)) * raty);
                var cc = colourPresets.GetPixel(p1, p2);
                c = cc;
            }

            // The text row is positioned by the presets texture's pixel height, not by the
            // 200-pixel rect height.
            Rect RGBTEXT = new Rect(0, 41 + y + colourPresets.height, 300, 30);

            GUI.BeginGroup(RGBTEXT);
            var boxwidth = 40f;
            try
            {
                string r = "";
                string g = "";
                string b = "";

                // Each field is redrawn from c every frame, so an edit only takes effect when it
                // passes the regex. Fields are capped at three characters.
                r = GUI.TextField(new Rect(0, 0, boxwidth, 20), SillyColourConvert(c.r), 3);
                g = GUI.TextField(new Rect(boxwidth + 10, 0, boxwidth, 20), SillyColourConvert(c.g), 3);
                b = GUI.TextField(new Rect(boxwidth * 2 + 20, 0, boxwidth, 20), SillyColourConvert(c.b), 3);
                // Accepts whole numbers from 0 to 255, optionally with leading zeros up to three
                // digits, e.g. "007".
                Regex rgx = new Regex("^([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])$");
                if (rgx.IsMatch(r))
                {
                    c.r = float.Parse(r) / 255;
                }
                if (rgx.IsMatch(g))
                {
                    c.g = float.Parse(g) / 255;
                }
                if (rgx.IsMatch(b))
                {
                    c.b = float.Parse(b) / 255;
                }
            }
            catch (Exception e)
            {

            }
            GUI.EndGroup();

        }

        /// <summary>
        /// PreClose runs however the window is closed, so escape, the X and the close button all
        /// apply the colour.
        /// </summary>
        public override void PreClose()
        {
            if (a1 != null)
            {
                foreach (Apparel app in a1)
                {
                    app.SetColor(c);
                }
            }
            else
            {
                a.SetColor(c);
            }
        }

        /// <summary>
        /// Maps a 0..1 channel to a 0..255 string. For example, 0.5 gives 127.5, which rounds to
        /// 128.
        /// </summary>
        private string SillyColourConvert(float f)
        {
            var str = "0";
            try
            {
                str = Mathf.RoundToInt(f * 255).ToString();
            }
            catch (Exception e)
            {
            }
            return str;
        }
    }
}
