/*
 * Shows a pausing window for picking one colour for a single apparel item or a list of items. The
 * colour can be picked by clicking or dragging over a picker texture or a preset texture, or by
 * typing 0–255 RGB values. A preview box drawn every frame shows the current colour. The colour is
 * written to the apparel in PreClose, so closing the window in any way applies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using System.Text.RegularExpressions;

namespace Snappy_Dresser
{
    public class ColourUI : Window
    {
        protected static readonly Vector2 WinSize = new Vector2(320f, 340f);

        Apparel apparel;
        List<Apparel> apparelList;
        Color colour;

        Texture2D colourPicker;
        Texture2D colourPresets;
        Texture2D previewTex;

        public ColourUI(Apparel apparel)
        {
            // A blank texture drawn tinted by GUI.color acts as the swatch that previews the
            // current colour.
            previewTex = new Texture2D(100, 20);
            colourPicker = ContentFinder<Texture2D>.Get("UI/Colourpicker_Texture");
            colourPresets = ContentFinder<Texture2D>.Get("UI/Presets");

            closeOnEscapeKey = true;
            this.doCloseButton = true;
            this.doCloseX = true;
            this.forcePause = true;

            this.apparel = apparel;
            this.colour = apparel.DrawColor;

            // A null list tells PreClose to colour only the single item.
            this.apparelList = null;

        }

        /// <summary>
        /// The starting colour is taken from the first item, or white when the list is empty.
        /// </summary>
        public ColourUI(List<Apparel> apparelList)
        {
            previewTex = new Texture2D(100, 20);
            colourPicker = ContentFinder<Texture2D>.Get("UI/Colourpicker_Texture");
            colourPresets = ContentFinder<Texture2D>.Get("UI/Presets");

            closeOnEscapeKey = true;
            this.doCloseButton = true;
            this.doCloseX = true;
            this.forcePause = true;

            this.apparel = apparelList.FirstOrDefault();
            this.colour = apparel == null ? Color.white : apparel.DrawColor;

            // A non-null list makes PreClose colour every item in it.
            this.apparelList = apparelList;

        }

        public override void DoWindowContents(Rect inRect)
        {

            float x = 0;
            float y = 0;
            Rect full = new Rect(x+10, y, 300, 20);
            GUI.Label(full, "Snappy.ChoiceColor".Translate());
            full = new Rect(x, y + 20, 300, 20);
            GUI.color = colour;
            GUI.Box(full, previewTex);

            // The tint is reset so the picker and preset textures are drawn in their own colours.
            GUI.color = Color.white;
            Rect pickerRect = new Rect(0, 41 + y, 200, 200);
            // RepeatButton reports true on every frame the mouse is held, so dragging keeps
            // updating the colour.
            if (GUI.RepeatButton(pickerRect, colourPicker, GUI.skin.label))
            {
                Vector2 p = Event.current.mousePosition;
                var x1 = p.x - pickerRect.x;
                var y1 = p.y - pickerRect.y;

                var ratx = colourPicker.width / pickerRect.width;
                var raty = colourPicker.height / pickerRect.height;

                var p1 = (int)(x1 * ratx);
                // The click is scaled from rect space to texture pixels, and y is flipped because
                // GetPixel counts rows from the bottom. Example: for a 400×400 texture in this
                // 200×200 rect, a click at (50, 50) inside the rect reads pixel (100, 300).
                var p2 = (int)((pickerRect.height - y1) * raty);

                colour = colourPicker.GetPixel(p1, p2);
            }
            Rect presetsRect = new Rect(205, 41 + y, 100, 200);
            if (GUI.RepeatButton(presetsRect, colourPresets, GUI.skin.label))
            {
                Vector2 p = Event.current.mousePosition;
                var x1 = p.x - presetsRect.x;
                var y1 = p.y - presetsRect.y;
                var ratx = colourPresets.width / presetsRect.width;
                var raty = colourPresets.height / presetsRect.height;
                var p1 = (int)(x1 * ratx);
                var p2 = (int)((presetsRect.height - y1) * raty);
                colour = colourPresets.GetPixel(p1, p2);
            }

            // The typed RGB fields sit below the picker area, offset by the preset texture's pixel
            // height.
            Rect rgbRect = new Rect(0, 41 + y + colourPresets.height, 300, 30);

            GUI.BeginGroup(rgbRect);
            var boxwidth = 40f;
            try
            {
                // Each field is redrawn from colour every frame, so an edit only takes effect when it
                // passes the regex. Fields are capped at three characters.
                string r = GUI.TextField(new Rect(0, 0, boxwidth, 20), SillyColourConvert(colour.r), 3);
                string g = GUI.TextField(new Rect(boxwidth + 10, 0, boxwidth, 20), SillyColourConvert(colour.g), 3);
                string b = GUI.TextField(new Rect(boxwidth * 2 + 20, 0, boxwidth, 20), SillyColourConvert(colour.b), 3);
                // The pattern accepts whole numbers 0–255 of up to three digits. "128" gives
                // 128/255 ≈ 0.502. A cleared field matches nothing, so that channel keeps its
                // value.
                Regex rgx = new Regex("^([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])$");
                if (rgx.IsMatch(r))
                {
                    colour.r = float.Parse(r) / 255;
                }
                if (rgx.IsMatch(g))
                {
                    colour.g = float.Parse(g) / 255;
                }
                if (rgx.IsMatch(b))
                {
                    colour.b = float.Parse(b) / 255;
                }
            }
            catch (Exception e)
            {

            }
            GUI.EndGroup();

        }

        /// <summary>
        /// Applies the chosen colour to each listed item, or to the single item when no list was
        /// given.
        /// </summary>
        public override void PreClose()
        {
            if (apparelList != null)
            {
                foreach (Apparel app in apparelList)
                {
                    app.SetColor(colour);
                }
            }
            else
            {
                apparel.SetColor(colour);
            }
        }

        private string SillyColourConvert(float f)
        {
            var str = "0";
            try
            {
                // Maps a 0–1 channel to a 0–255 string. For example, 0.5 gives 127.5, which rounds
                // to 128; "0" is the fallback.
                str = Mathf.RoundToInt(f * 255).ToString();
            }
            catch (Exception e)
            {
            }
            return str;
        }
    }
}
