namespace Jalromex.AI
{
    //----------------------------------------------------------------------------
    //
    // A wheel is composed of slices. Each slice has an attached weight. The
    // probability that the wheel will stop in a particular slice is equal to the
    // weight associated with that slice / total amount of weights accumulated
    // from all slices
    //----------------------------------------------------------------------------
    public class RouletteSlice
    {
        /// <summary>
        /// Name returned by Spin when no slice is chosen.
        /// </summary>
        public static string  mBlankName = "<Blank>";

        /// <summary>
        /// A weight of 0 means the wheel never stops on this slice.
        /// </summary>
        private float mWeight;
        private string mName;

        public RouletteSlice()
        {
            mWeight = 0;
            mName = mBlankName;
        }

        public RouletteSlice( float weight, string name )
        {
            mWeight = weight;
            mName = name;
        }

        public float GetWeight()
        {
            return mWeight;
        }

        public string GetName()
        {
            return mName;
        }
    }
}
