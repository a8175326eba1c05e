/*
 * Measures and draws a whole rule at a point using two fonts.
 */
using System.Drawing;

namespace BNFUP.Interfaces
{
    public interface IRuleDrawing
    {
        SizeF MeasureRule(Graphics gr, Font fextra, Font fmain);
        void DrawRule(Graphics gr, float x, float y, Font fextra, Font fmain);
    }
}
