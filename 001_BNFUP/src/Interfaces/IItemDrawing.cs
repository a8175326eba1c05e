using System.Drawing;

namespace BNFUP.Interfaces
{
    /// <summary>
    /// Item that can measure and draw itself in a rule diagram.
    /// </summary>
    public interface IItemDrawing
    {
        // Colour for this item
        Color ForeColor { get; set; }
        
        // Compute the size of the item in the context
        SizeF Measure(Graphics gr, Font fextra, Font fmain);

        // Draw the item in the context at the point specified
        void Draw(Graphics gr, float x, float y, Font fextra, Font fmain);
    }
}
