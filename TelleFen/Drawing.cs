using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    /// <summary>
    ///  this is intended for EXTREMELY simple debug drawing purposes, and will be rather
    ///  slow to use (so don't rely on it in the actual built version)
    /// </summary>
    public static class Drawing
    {
        /// <summary>
        ///  this draws a rectangle stretched and rotated to run from the origin point
        ///  to the target point
        /// </summary>
        public static void Line(SpriteBatch Renderer, Texture2D Source, Vector2 Origin, Vector2 Target,
            float Thickness, Color Tint, float Depth)
        {
            // Source is stretched by Dimensions, so the length and Thickness are in pixels only
            // when Source is 1x1. For example, a 1x1 texture from (0,0) to (30,40) is drawn 50
            // long.
            float Angle = Utility.PointToPointAngle(Origin, Target);
            Vector2 Dimensions = new Vector2(Vector2.Distance(Origin, Target), Thickness);

            // The origin's Y is half the source height, so the line is centred across its path.
            Renderer.Draw(Source, Origin, null, Tint, Angle, new Vector2(0, Source.Height/2f), Dimensions, SpriteEffects.None, Depth);
        }

        public static void Box(SpriteBatch Renderer, Texture2D Source, Vector2 Origin, Vector2 Target,
            float Thickness, Color Tint, float Depth)
        {
            // The four lines go round the corners in turn, each starting where the previous one
            // ended.
            Line(Renderer, Source, Origin, new Vector2(Target.X, Origin.Y), Thickness, Tint, Depth);
            Line(Renderer, Source, new Vector2(Target.X, Origin.Y), Target, Thickness, Tint, Depth);
            Line(Renderer, Source, Target, new Vector2(Origin.X, Target.Y), Thickness, Tint, Depth);
            Line(Renderer, Source, new Vector2(Origin.X, Target.Y), Origin, Thickness, Tint, Depth);
        }

        public static void Box(SpriteBatch Renderer, Texture2D Source, Rectangle Bounds,
            float Thickness, Color Tint, float Depth)
        {
            // Target is the corner one past the right and bottom edges.
            Box(Renderer, Source, new Vector2(Bounds.X, Bounds.Y),
                new Vector2(Bounds.X + Bounds.Width, Bounds.Y + Bounds.Height), Thickness, Tint, Depth);
        }
    }
}
