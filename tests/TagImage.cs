using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DirectConfig.Tests
{
    /// <summary>
    /// Puts a fresh copy of a tag image on both reader stand-ins
    /// </summary>
    internal static class TagImage
    {
        internal const string SampleUid = "E0040150A1B2C3D4";
        internal const string FeigDeviceId = "03A1F2C7";

        /// <summary>
        /// Four directories above the test output directory.
        /// </summary>
        internal static readonly string Sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "native", "sample-tag.txt"));

        /// <summary>
        /// These environment variables are process-wide, which is why the assembly turns off test
        /// parallelization.
        /// </summary>
        internal static void Use(string image = null)
        {
            // Each call writes a new temp file, so writes never reach Sample, which SampleMemory
            // and UseChanged read.
            string copy = Path.Combine(Path.GetTempPath(), "tag-" + Guid.NewGuid().ToString("N") + ".txt");
            File.Copy(image ?? Sample, copy);
            // Both readers share one copy until a test points one of the variables elsewhere.
            Environment.SetEnvironmentVariable("FEIG_TAG_IMAGE", copy);
            Environment.SetEnvironmentVariable("CR95HF_TAG_IMAGE", copy);
        }

        /// <summary>
        /// Puts a copy of the sample tag image, with the given text of it replaced, on both reader stand-ins
        /// </summary>
        internal static void UseChanged(params (string text, string replacement)[] changes)
        {
            string image = Path.Combine(Path.GetTempPath(), "tag-" + Guid.NewGuid().ToString("N") + ".txt");
            string content = File.ReadAllText(Sample);
            foreach (var change in changes)
            {
                // Every occurrence is replaced. Text that is not found leaves the image unchanged
                // without an error.
                content = content.Replace(change.text, change.replacement);
            }
            File.WriteAllText(image, content);
            Use(image);
        }

        /// <summary>
        /// The memory of the sample tag image
        /// </summary>
        internal static byte[] SampleMemory()
        {
            var memory = new System.Collections.Generic.List<byte>();
            foreach (string line in File.ReadAllLines(Sample))
            {
                int colon = line.IndexOf(':');
                // Comment lines and lines without a colon after their first character hold no
                // memory.
                if (!line.StartsWith("#") && colon > 0)
                {
                    foreach (string value in line.Substring(colon + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Each value is parsed as hex and must fit in a byte, or Convert.ToByte
                        // throws.
                        memory.Add(Convert.ToByte(value, 16));
                    }
                }
            }
            return memory.ToArray();
        }
    }
}
