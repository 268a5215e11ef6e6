/*
 * Shared helpers for AI code. A single process-wide Random feeds every random helper through the
 * Random property, and SeedRNG swaps it for a seeded one. Built on it are random floats, vectors,
 * booleans and directions, along with float Lerp and Clamp. The rest convert between the four-way
 * Direction enum and unit vectors or axis signs in screen space, where Y grows downward, and every
 * one of those conversions throws on NONE or any value outside the four cases.
 */
using System;
using SdlDotNet.Core;

namespace Jalromex.AI
{
    public static class Utils
    {
        /// <summary>
        /// Values 0 to 3 run clockwise on screen from UP, which RandomDirection relies on when it
        /// casts Random.Next(4); NONE lies outside that range and is rejected by every conversion
        /// below.
        /// </summary>
        public enum Direction
        {
            UP = 0,
            RIGHT = 1,
            DOWN = 2,
            LEFT = 3,
            NONE = -1
        }

        /// <summary>
        /// Per-direction step: the first four entries follow Direction order (UP, RIGHT, DOWN,
        /// LEFT) with Y negative for up, and the last four are diagonals of 0.7 per axis, so read
        /// together with directionTableY index 4 is up-right (0.7, -0.7), 5 down-right, 6 down-left
        /// and 7 up-left.
        /// </summary>
        public static float[] directionTableX =
    {
	     0.0f,
         1.0f,
         0.0f,
        -1.0f,
         0.7f,
         0.7f,
        -0.7f,
        -0.7f
    };
        /// <summary>
        /// Y half of the table above; it must stay index-aligned with directionTableX.
        /// </summary>
        public static float[] directionTableY =
    {
        -1.0f,
         0.0f,
         1.0f,
         0.0f,
        -0.7f,
         0.7f,

        0.7f,
        -0.7f
    };

        /// <summary>
        /// All helpers read the generator through the Random property, so replacing this field, as
        /// SeedRNG does, changes the source for every one of them at once.
        /// </summary>
        public static Random mRandom = new System.Random();
        public static Random Random
        {
            get
            {
                return mRandom;
            }
        }

        /// <summary>
        /// After this call the same seed gives the same sequence of later draws; values already
        /// drawn are unaffected.
        /// </summary>
        public static void SeedRNG(int seed)
        {
            mRandom = new Random( seed );
        }

        /// <summary>
        /// Random floats
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static float RandomInRange(float min, float max)
        {
            // NextDouble lies in [0, 1), so the result lies in [min, max); e.g. min 2, max 6 and a
            // draw of 0.25 give 0.25 * 4 + 2 = 3. If min exceeds max the range simply runs
            // downward.
            float ValueInRange = ((float)Random.NextDouble() * (max - min) + min);
            return ValueInRange;
        }

        /// <summary>
        /// Random VectorXf
        /// </summary>
        /// <param name="magnitude"></param>
        /// <returns></returns>
        public static Vector RandomVector2(float magnitude)
        {
            // Each component is drawn from [-1, 1) and then scaled, so each lies in [-magnitude,
            // magnitude) and the length varies up to about 1.41 times magnitude; Z is 0.
            Vector NewVector = new Vector(Utils.RandomInRange(-1, 1), Utils.RandomInRange(-1, 1), 0);
            NewVector *= magnitude;
            return NewVector;
        }

        /// <summary>
        /// Random VectorXf
        /// </summary>
        /// <param name="magnitude"></param>
        /// <returns></returns>
        public static Vector RandomVector3(float magnitude)
        {
            // Like RandomVector2 but with a random Z as well, so the length can reach about 1.73
            // times magnitude.
            Vector NewVector = new Vector(Utils.RandomInRange(-1, 1), Utils.RandomInRange(-1, 1), Utils.RandomInRange(-1, 1));
            NewVector *= magnitude;
            return NewVector;
        }

        
        /// <summary>
        /// A randomly true or false value with a probability for each
        /// Default probability for CHANCEOFTRUE is 50%
        /// </summary>
        /// <returns></returns>
        public static bool RandomBool()
        {
            return RandomBool(0.5f);
        }

        /// <summary>
        /// A randomly true or false value with a probability for each
        /// Default probability for CHANCEOFTRUE is 50%
        /// </summary>
        /// <returns></returns>
        public static bool RandomBool( float probabilityOfTrue )
        {
            // True with the given chance: 0 or less never yields true, 1 or more always does, and
            // 0.25 is true for about a quarter of draws.
            return (float)Random.NextDouble() < probabilityOfTrue;
        }

        public static Direction RandomDirection()
        {
            // Next(4) yields 0 to 3, which maps onto UP, RIGHT, DOWN and LEFT, so NONE is never
            // returned.
            return (Direction)Random.Next(4);
        }

        /// <summary>
        /// Linear interpolation for floats
        /// </summary>
        /// <param name="x"></param>
        /// <param name="x0"></param>
        /// <param name="x1"></param>
        /// <param name="y0"></param>
        /// <param name="y1"></param>
        /// <param name="clampToRange"></param>
        /// <returns></returns>
        public static float Lerp(float x, float x0, float x1, float y0, float y1, bool clampToRange)
        {
            // Fraction of the way x lies along [x0, x1]; x1 must differ from x0. E.g. x 5 over [0,
            // 10] gives 0.5, which maps onto [100, 200] as 150, while x 15 gives 1.5, which yields
            // 200 with clamping and 250 without.
            float s = (x - x0) / (x1 - x0);
            if (clampToRange)
            {
                Utils.Clamp(ref s, 0.0f, 1.0f);
            }
            float a = y0 + (y1 - y0) * s;

            return a;
        }

        /// <summary>
        /// Clamp a float between vales
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static float Clamp(ref float value, float min, float max)
        {
            // The value is written back through ref as well as returned. Max is tested first, so
            // if min exceeds max the outcome depends on which test fires: with min 5 and max 3, 4
            // becomes 3 but 2 becomes 5.
            if (value > max)
            {
                value = max;
            }
            else if (value < min)
            {
                value = min;
            }

            return value;
        }

        /// <summary>
        /// Unit vector in screen space with Y pointing down, so UP is (0, -1); NONE falls through
        /// to the exception.
        /// </summary>
        internal static Vector DirectionAsVector(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return new Vector(0, 1, 0);
                case Direction.UP:
                    return new Vector(0, -1, 0);
                case Direction.LEFT:
                    return new Vector(-1, 0, 0);
                case Direction.RIGHT:
                    return new Vector(1, 0, 0);
            }
            throw new Exception( "Bad supplied direction" );
        }

        /// <summary>
        /// Maps each of the four directions to its opposite; NONE throws.
        /// </summary>
        public static Direction FlipDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return Direction.UP;
                case Direction.UP:
                    return Direction.DOWN;
                case Direction.LEFT:
                    return Direction.RIGHT;
                case Direction.RIGHT:
                    return Direction.LEFT;
            }

            throw new Exception("Bad supplied direction");

        }

        /// <summary>
        /// Draws of 0.5 and below give RIGHT and the rest LEFT, so each comes up about half the
        /// time.
        /// </summary>
        public static Direction RandomLeftRight()
        {
            if (Random.NextDouble() <= .5) return Direction.RIGHT;

            return Direction.LEFT;
        }

        /// <summary>
        /// An X of exactly zero counts as RIGHT.
        /// </summary>
        public static Direction VectorIsLeftOrRight(Vector vec)
        {
            if (vec.X < 0) return Direction.LEFT;

            return Direction.RIGHT;
        }

        /// <summary>
        /// Y grows downward, so negative Y is UP; a Y of zero counts as DOWN.
        /// </summary>
        public static Direction VectorIsUpOrDown(Vector vec)
        {
            if (vec.Y < 0) return Direction.UP;

            return Direction.DOWN;
        }

        /// <summary>
        /// Same mapping as DirectionAsVector: Y points down and NONE throws.
        /// </summary>
        public static Vector VectorFromDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return new Vector(0, 1, 0);
                case Direction.UP:
                    return new Vector(0, -1, 0);
                case Direction.LEFT:
                    return new Vector(-1, 0, 0);
                case Direction.RIGHT:
                    return new Vector(1, 0, 0);
            }

            throw new Exception("Bad supplied direction");
        }

        /// <summary>
        /// Horizontal component only: -1 for LEFT, 1 for RIGHT and 0 for the vertical directions;
        /// NONE throws.
        /// </summary>
        public static int DirectionAsHorizontalSign(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return 0;
                case Direction.UP:
                    return 0;
                case Direction.LEFT:
                    return -1;
                case Direction.RIGHT:
                    return 1;
            }

            throw new Exception("Bad supplied direction");
        }

        /// <summary>
        /// Vertical counterpart: UP is -1 because Y grows downward, and NONE throws.
        /// </summary>
        public static int DirectionAsVerticalSign(Direction dir)
        {
            switch (dir)
            {
                case Direction.UP:
                    return -1;
                case Direction.DOWN:
                    return 1;
                case Direction.LEFT:
                    return 0;
                case Direction.RIGHT:
                    return 0;
            }

            throw new Exception("Bad supplied direction");
        }
    }
}
