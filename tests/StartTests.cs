/*
 * Starts the example in a fresh folder and checks the start-up log and the config file it writes,
 * then edits two values in that file and starts again in the same folder to see them used. The
 * assembly attribute turns off parallel runs across the whole test assembly, so tests sharing
 * static plug-in state never overlap.
 */
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StartTests
    {
        // J1: the config file with its 8 sections and descriptions, every patch and self-test line,
        // the ready line; values already in the file are read back.
        [Fact]
        public void StartWritesConfigPatchesAndReadsValuesBack()
        {
            var run = new ExampleRun();
            run.Run();
            Assert.Equal(15, run.Count(@"\[Patch\] OK "));
            Assert.Equal(8, run.Count(@"\[SelfTest\] OK "));
            Assert.Contains("[SelfTest] 15/15 patches applied, 0 reflected members missing.", run.Out);
            Assert.Contains("ready. Window key F6. Next map: Large, style Wildlands.", run.Out);
            string cfg = run.File(ExampleRun.Cfg);
            // Section headers are counted by a numbered form such as [01. Name].
            Assert.Equal(8, Regex.Matches(cfg, @"^\[0\d\. [^\]]+\]", RegexOptions.Multiline).Count);
            Assert.Contains("MapSizePreset = Large", cfg);
            Assert.Contains("Opens and closes this settings window.", cfg);

            // Replace only changes text that matches exactly; if the written defaults differed,
            // the file would stay as it was and the last assertion would fail.
            System.IO.File.WriteAllText(System.IO.Path.Combine(run.Dir, ExampleRun.Cfg),
                cfg.Replace("MapSizePreset = Large", "MapSizePreset = Huge").Replace("TerrainStyle = Wildlands", "TerrainStyle = Classic"));
            // The second start reuses the same folder, so it reads the edited file.
            run.Run();
            Assert.Contains("Next map: Huge, style Classic.", run.Out);
        }
    }
}
