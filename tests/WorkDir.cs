using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A new temporary folder made the current directory for one test: Program.DataPath is "", so
    /// the engine reads and writes its files there. Dispose goes back and deletes it.
    /// </summary>
    sealed class WorkDir : IDisposable
    {
        readonly string mPrevious = Environment.CurrentDirectory;
        readonly string mPath = Path.Combine(Path.GetTempPath(), "jalromex-test-" + Guid.NewGuid().ToString("N"));

        public WorkDir()
        {
            Directory.CreateDirectory(mPath);
            Environment.CurrentDirectory = mPath;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = mPrevious;
            Directory.Delete(mPath, true);
        }

        /// <summary>
        /// The game's folder: the data root of the shipped data.
        /// </summary>
        public static readonly string Game = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_DoomCottage"));

        /// <summary>
        /// Copies the game's shipped resources folder into the current folder, so that a test may
        /// write over it.
        /// </summary>
        public static void CopyGameData()
        {
            string resources = Path.Combine(Game, "resources");
            foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine("resources", file.Substring(resources.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        /// <summary>
        /// Writes a white 24-bit BMP, which SDL_image reads.
        /// </summary>
        public static void WriteBmp(string file, int width, int height)
        {
            int row = (width * 3 + 3) & ~3;
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + row * height); w.Write(0); w.Write(54);
                w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24);
                w.Write(0); w.Write(row * height); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
                byte[] pixels = new byte[row * height];
                for (int i = 0; i < pixels.Length; i++) pixels[i] = 255;
                w.Write(pixels);
            }
        }
    }
}
