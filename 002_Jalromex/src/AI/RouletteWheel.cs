/*
 * Picks a name at random, with each name's chance proportional to its weight. Slices are appended
 * with a weight, and a running total of the weights is kept beside them. Spin draws a point along
 * that total and walks the slices to find the one it falls in. The constructor calls Init, which
 * also empties a wheel so it can be reused.
 */
using System;
using System.Collections.Generic;

namespace Jalromex.AI
{
    public class RouletteWheel
    {
        /// <summary>
        /// Shared by every wheel, so all spins draw from one sequence.
        /// </summary>
        public static Random mRandom = new Random();

        //----------------------------------------------------------------------------
        //
        // The wheel is implements as a list of RouletteSlices
        //----------------------------------------------------------------------------
        private float mTotalCircumference;
        private List<RouletteSlice> mSlices = new List<RouletteSlice>();

        public RouletteWheel()
        {
            Init();
        }

        public int NumSlices()
        {
            return mSlices.Count;
        }

        public void AddSlice( string name )
        {
            AddSlice( name, 1.0f );
        }

        //------------------------------------AddSlice--------------------------------
        //
        //----------------------------------------------------------------------------
        public void AddSlice( string name, float weight )
        {
            mSlices.Add( new RouletteSlice( weight, name ) );
            // Kept in step with the list so Spin need not add up the weights each time; only Init
            // resets it.
            mTotalCircumference += weight;
        }

        public string Spin()
        {
            if ( mSlices.Count > 0 )
            {
                // Example: weights 1 and 3 give a total of 4. A draw of 0.3 gives 1.2, which is
                // 0.2 after the first slice and -2.8 after the second, so the second slice is
                // picked.
                double Spin = (mRandom.NextDouble()) * mTotalCircumference;

                foreach ( RouletteSlice slice in mSlices )
                {
                    Spin -= slice.GetWeight();

                    if ( Spin <= 0 )
                    {
                        return slice.GetName();
                    }
                }

                // Reached only when no slice brings the remainder to zero or below.
                return RouletteSlice.mBlankName;
            }
            else
            {
                return RouletteSlice.mBlankName;
            }
        }

        public string GetSlice( int index )
        {
            return mSlices[index].GetName();
        }

        public void Init()
        {
            mTotalCircumference = 0.0f;
            mSlices.Clear();
        }
    };
}
