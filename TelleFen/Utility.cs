using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace TelleFen
{
    /// <summary>
    /// Shared helpers for angles, float snapping, random numbers, update counts and the phone's
    /// message box.
    /// </summary>
    public static class Utility
    {
        private static Random _RandomGenerator = null;
        private static Vector2 _Right = new Vector2(1,0);
        public static Vector2 NegativeUnit = new Vector2(-1,-1); 

        #region Angle Helpers

        // Clamps angle into a value between 0 and 2pi
        public static float CorrectAngle(float ToCorrect)
        {
            // Only one turn is added or taken away, so input must lie in (-2pi, 4pi). For example,
            // 7 becomes 7 - 6.283 = 0.717.
            if(ToCorrect >= MathHelper.TwoPi) {ToCorrect -= MathHelper.TwoPi;}
            else if(ToCorrect < 0) {ToCorrect += MathHelper.TwoPi;}
            return ToCorrect;
        }

        // Finds the difference between two angles, converted to prevent the spin from the long way around
        public static float AngleDifference(float Current, float Target)
        {
            float Retval = Target - Current;
            // When both angles are in [0, 2pi) the result lies in [-pi, pi]. For example, Current
            // 0.1 and Target 6.2 give 6.1 - 2pi = -0.183, a short turn backwards.
            if(Retval > MathHelper.Pi) {Retval -= MathHelper.TwoPi;}
            else if(Retval < -MathHelper.Pi) {Retval += MathHelper.TwoPi;}
            return Retval;
        }

        // Finds the angle at the source Location to face the destination Target which is the target Location
        public static float PointToPointAngle(Vector2 Location, Vector2 Target)
        {
            // This default is kept only when the X values are equal. A target with a larger Y ends
            // at pi/2, a smaller Y at 3pi/2, and the same point at 0.
            float Angle = MathHelper.Pi+Math.Sign(Target.Y-Location.Y)*MathHelper.PiOver2; // if x is the same.

            // Atan is only reached when X differs, so the division never has a zero divisor.
            if(Location.X > Target.X)
            {
                Angle = (float)Math.Atan((Target.Y-Location.Y)/(Target.X-Location.X));
            }
            else if(Location.X < Target.X)
            {
                Angle = MathHelper.Pi+(float)Math.Atan((Target.Y-Location.Y)/(Target.X-Location.X));
            }

            // Adding pi makes 0 face +X: a target straight to the right gives CorrectAngle(2pi) =
            // 0, and one to the left gives pi. This matches AngledNormal.
            return CorrectAngle(MathHelper.Pi+Angle);
        }
        #endregion

        #region Fixes for Drift/Calculation problems
        // Snaps a value to zero, or to TargetValue, when it lies within Threshold of it.
        public static float CorrectFloat(float ToCorrect, float Threshold)
        {
            return CorrectFloat(ToCorrect,Threshold,0);
        }

        public static float CorrectFloat(float ToCorrect, float Threshold, float TargetValue)
        {
            // Both bounds are exclusive and the sign of Threshold is ignored. CorrectFloat(0.004,
            // 0.01) gives 0, but exactly 0.01 stays 0.01.
            if((ToCorrect < TargetValue+Math.Abs(Threshold)) && (ToCorrect > TargetValue-Math.Abs(Threshold)))
            {
                ToCorrect = TargetValue;
            }
            return ToCorrect;
        }
        #endregion

        #region Somewhat Random Number Generation
        public static int GetNextRandom(int Maximum)
        {
            return GetNextRandom(0,Maximum);
        }

        public static int GetNextRandom(int Minimum, int Maximum)
        {
            // One generator is created on first use and shared by every overload.
            if(_RandomGenerator == null) _RandomGenerator = new Random();
            if(Minimum == Maximum) return Minimum; // for NextInt32 bound errors.
            // Maximum is never returned. Random.Next throws ArgumentOutOfRangeException when
            // Minimum is greater than Maximum.
            return _RandomGenerator.Next(Minimum,Maximum);
        }

        public static float GetNextRandom(float Maximum)
        {
            return GetNextRandom(0f,Maximum);
        }

        public static float GetNextRandom(Vector2 Range)
        {
            return GetNextRandom(Range.X,Range.Y);
        }

        // Returns a float between Minimum and Maximum, in steps of a thousandth of the range <- use this for particles!!
        public static float GetNextRandom(float Minimum, float Maximum)
        {
            if(_RandomGenerator == null) _RandomGenerator = new Random();
            if(Minimum == Maximum) return Minimum; // for NextInt32 bound errors.
            // Next(1000) gives 0 to 999, so Maximum is never reached. For 0 to 2 the results are
            // 0, 0.002, ... 1.998. A reversed range does not throw here; it counts downwards from
            // Minimum.
            return Minimum+(Maximum-Minimum)*0.001f*_RandomGenerator.Next(1000);
        }

        public static int GetNextRandomSign()
        {
            return GetNextRandomSign(false);
        }

        public static int GetNextRandomSign(bool AllowZero)
        {
            // GetNextRandom(2) gives 0 or 1, mapped to -1 or 1. GetNextRandom(3) - 1 also allows
            // 0.
            return (!AllowZero)?(GetNextRandom(2)*2-1):(GetNextRandom(3)-1);
        }
        #endregion

        #region Time and Dealing with Updates and Seconds
        // This assumes 30 FPS!!! Make sure you're watching for less updates on slower handsets.
        //    This will result in slightly OVERLONG delays. If on original handset, hit 29.4 updates/sec, YMMV.
        public static int UpdatesFromTime(int Minutes, int Seconds)
        {
            // 1800 is 30 updates times 60 seconds, so 1 minute 10 seconds gives 2100 updates.
            return (1800*Minutes)+(30*Seconds);
        }

        public static int UpdatesFromTime(float Seconds)
        {
            // The cast truncates, so 1.55 s gives 46 updates and anything under 1/30 s gives 0.
            return (int)(30.0f*Seconds);
        }
        #endregion

        #region Rendering Helper Methods
        // When you want to visualise a nice normal, or a logical spread of positions for a unit vector, use this.
        public static Vector2 AngledNormal(float Angle)
        {
            // Rotating (1,0) by Angle about Z gives (cos, sin). For example, PiOver2 gives roughly
            // (0,1).
            return Vector2.Transform(_Right, Quaternion.CreateFromYawPitchRoll(0, 0, Angle));
        }

        // Used for creating particles for waterfallers to trigger effects once they're off-screen
        public static Vector2 PositionOffScreen(float Margin, Rectangle Area)
        {
            // Side 0 is above the area, 1 left, 2 below and 3 right. The other coordinate is
            // picked along that edge.
            int Side = GetNextRandom(4);
            Vector2 Position = Vector2.Zero;

             if(Side == 0) Position.Y = Area.Top-Margin;
             if(Side == 1) Position.X = Area.Left-Margin;
             if(Side == 2) Position.Y = Area.Y+Area.Height+Margin;
             if(Side == 3) Position.X = Area.X+Area.Width+Margin;

             // Area values are ints, so the int overload runs and the far edge coordinate is never
             // picked.
             if(Side == 0 || Side == 2) Position.X = GetNextRandom(Area.X,Area.X+Area.Width);
              else Position.Y = GetNextRandom(Area.Y,Area.Y+Area.Height);
            
            return Position;
        }
        #endregion

        #region Windows Phone Specific Helpers

        public static void MsgBoxError(string Title, string Message, AsyncCallback Callback, params string[] Buttons)
        {
            // First, make sure the MSG Box isn't already doing something (on another scene?)
            while(Guide.IsVisible){}

            List<string> ButtonsToRender = new List<string>();
            for(int Counter = 0; Counter < Buttons.Length; Counter++) ButtonsToRender.Add(Buttons[Counter]);

            // The first button has focus, and the callback gets null as its state.
            Guide.BeginShowMessageBox(Title, Message, ButtonsToRender,0,MessageBoxIcon.Alert,Callback,null);
        }

        // Added this here as it gets a lot of use, and turns a List of "Key:Value" Strings into an actual Dictionary
        public static Dictionary<string,string> ListToDictionary(this List<string> ToConvert)
        {
            Dictionary<string,string> Result = new Dictionary<string, string>();
            // Entries with no colon, or with a colon at index 0, are skipped. The value is only
            // the text between the first and second colon, so "a:b:c" gives "b". A repeated key
            // keeps its last value.
            foreach(string Datum in ToConvert) if(Datum.IndexOf(":") > 0) Result[Datum.Split(':')[0]] = Datum.Split(':')[1];
            return Result;
        }

        #endregion

        #region Null Checks
        /// <summary>
        /// As an extension method this runs on a null reference without throwing.
        /// </summary>
        public static bool IsNull(this object ToCheck)
        {
            return ToCheck == null;
        }

        public static bool IsNotNull(this object ToCheck)
        {
            return ToCheck != null;
        }
        #endregion
    }
}
