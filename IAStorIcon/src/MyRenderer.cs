/*
 * Draws context menu check marks and selected item text differently when Windows High Contrast is
 * on, layering custom drawing over the professional renderer's default output.
 */
using System.Windows.Forms;
using System.Drawing;

namespace IAStorIcon
{
    /// <summary>
    /// Render a black checked rectangle in place of grey on highlight (current context menu item)
    /// when in High Contrast mode.
    /// </summary>
    class MyRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            base.OnRenderItemCheck(e);
            if ((e.Item is ToolStripMenuItem)
                && SystemInformation.HighContrast)
            {
                Color hiliteColor = SystemColors.MenuHighlight;
                // A black highlight would merge with the black border square, so white is used
                // instead.
                if (hiliteColor.ToArgb() == Color.Black.ToArgb())
                {
                    hiliteColor = Color.White;
                }
                // Filling an 18-pixel square one pixel inside a 20-pixel black one leaves a
                // one-pixel black frame around the check.
                Rectangle bkd = new Rectangle(3, 1, 20, 20);
                Rectangle chk = new Rectangle(4, 2, 18, 18);

                using (SolidBrush bkdBrush = new SolidBrush(Color.Black))
                using (SolidBrush chkBrush = new SolidBrush(hiliteColor))
                {
                    e.Graphics.FillRectangle(bkdBrush, bkd);
                    e.Graphics.FillRectangle(chkBrush, chk);
                }
                e.Graphics.DrawImage(e.Image, new Point(5, 3));
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {

            if ((e.Item is ToolStripMenuItem) 
                && SystemInformation.HighContrast)
            {
                ToolStripMenuItem menuItem = e.Item as ToolStripMenuItem;
                // Only a selected or pressed item gets the highlight text colour, and the base
                // call below still draws the text.
                if (menuItem.Selected || menuItem.Pressed)
                {
                    e.TextColor = SystemColors.HighlightText;
                }
            }

            base.OnRenderItemText(e);
        }
    }
}
