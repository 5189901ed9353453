/*
 * Shows a pausing window that lists a pawn's worn apparel in a scrolling list of 50-pixel rows
 * with alternate shading. Each row's edit button opens a ColourUI for that item, and the top
 * button opens one for everything worn. On close, the pawn's apparel graphics are rebuilt so the
 * new colours are drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using RimWorld;

namespace Snappy_Dresser
{
    public class DresserUI : Window
    {
        protected static readonly Vector2 WinSize = new Vector2(420f, 650f);
        public static Color UniformColour = Color.white;

        private Pawn pawn;
        private const float row = 50f;
        private const float padding = 5f;
        private Texture2D editIcon = ContentFinder<Texture2D>.Get("UI/Edit-icon");

        Vector2 scrollPos = Vector2.zero;

        public DresserUI(Pawn pawn)
        {
            closeOnEscapeKey = true;
            this.doCloseButton = true;
            this.doCloseX = true;
            this.forcePause = true;
            this.pawn = pawn;
        }

        public override void DoWindowContents(Rect inRect)
        {
            Text.Font = GameFont.Small;
            // The title label is WinSize.y/2 + 45 = 370 pixels wide.
            GUI.Label(new Rect(0, 0, WinSize.y/2 + 45, row), "Snappy.Dresser".Translate());
            // Passes the pawn's whole worn-apparel list, so the chosen colour goes on every item.
            if (Widgets.TextButton(new Rect((inRect.width/2) - 75, row, 150, row), "Snappy.ChangeAll".Translate())) { ShowColourWindow(pawn.apparel.WornApparel); }

            int i = 0;
            // The list starts 100 pixels down, below the title row and button row of 50 pixels
            // each, and is 150 pixels shorter than the window area.
            Rect outRect = new Rect(0, 100, inRect.width, inRect.height - 150);
            // Content height is one row per item, so the scroll range fits every item.
            Rect viewRect = new Rect(0.0f, 0.0f, outRect.width - 16f, pawn.apparel.WornApparelCount * row);

            GUI.BeginGroup(outRect);
            scrollPos = GUI.BeginScrollView(outRect.AtZero(), scrollPos, viewRect);

			Color colour = new Color(0.15f, 0.15f, 0.15f);
            foreach (Apparel a in pawn.apparel.WornApparel)
            {
                // Even-indexed rows (0, 2, 4, …) get a dark background strip to give alternate
                // shading.
                if (i % 2 == 0)
                {
                    GUI.color = colour;
                    GUI.DrawTexture(new Rect(0, i * row, outRect.width, row), BaseContent.WhiteTex);
                    GUI.color = Color.white;
                }

                Widgets.ThingIcon(new Rect(0, i*row, row, row), a);

                    Text.Font = GameFont.Small;

                Widgets.Label(new Rect(row, i*row, outRect.width - 150, row), a.Label);
                // A y offset of padding + 4 = 9 centres the 32-pixel icon in the 50-pixel row (9 +
                // 32 + 9).
                if (Widgets.ImageButton(new Rect(outRect.width - 50, i * row + padding+4, 32, 32), editIcon)) { ShowColourWindow(a); }
                i = i + 1;
            }

            GUI.EndScrollView();
            GUI.EndGroup();
        }

       

        public override void PreClose()
        {
            // Rebuilding the graphics makes colour changes visible and also restores any overhead
            // graphics a dresser had removed.
            pawn.Drawer.renderer.graphics.ResolveApparelGraphics();
        }

        protected void ShowColourWindow(Apparel a)
        {
            Find.WindowStack.Add(new ColourUI(a));
        }

        protected void ShowColourWindow(List<Apparel> a)
        {
            Find.WindowStack.Add(new ColourUI(a));
        }
    }
}
