/*
 * Finds the data folder. DataPath starts empty, so files resolve from the working directory, and
 * SetupDataPath prefixes three parent levels when the named test file is absent.
 */
using System.IO ;

using SdlDotNet.Audio ;
using SdlDotNet.Core ;
using SdlDotNet.Input ;
using SdlDotNet.Graphics ;

namespace Jalromex
{
    public class Program
    {
        protected static void SetupDataPath( string testFilename )
        {
            if ( !File.Exists( Path.Combine( dataPath, testFilename ) ) )
            {
                dataPath = @"../../../" + dataPath ;
            }
        }

        public static string DataPath { get { return dataPath ; } }
        private static string dataPath = @"" ;
    }
}
