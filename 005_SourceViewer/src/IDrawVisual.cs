/*
 * Drawing contract: open a context, draw raw content, close it, plus hooks for each display state.
 */
using System.Windows.Media;

namespace MiveVo
{
    internal interface IDrawVisual
    {
        DrawingContext OpenDraw();

        void DrawRaw();

        void Draw();

        void CloseDraw();

        void DrawActive();

        void DrawMove();

        void DrawHover();

        void DrawActiveMulti();
    }
}
