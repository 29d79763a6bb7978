/*
 * xUnit tests for how boards are found, how a driver class is compiled and refused, how settings
 * are read and written by property name, how configurations are saved and loaded again, and how
 * unique ids are chosen. Tests that write configurations run in a folder from ProgramDir.Copy, so
 * no saved file reaches another test.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NorraTia.Tests
{
    public class BoardTests
    {
        /// <summary>
        /// Requires LoadBoards to succeed, then looks up the board by name; Find gives null for an
        /// unknown name.
        /// </summary>
        private static BoardInfo Imu6(Core core)
        {
            Assert.True(core.LoadBoards());
            return core.Boards.Find("IMU6");
        }

        [Fact]
        public void TheShippedBoardsLoad()
        {
            var core = new Core(new ListLogger(), ProgramDir.Copy());
            BoardInfo b = Imu6(core);
            Assert.Equal("NorraTia.Boards.Imu6", b.ClassName);
            // Single also checks that the board has exactly one class file.
            Assert.True(File.Exists(b.FullClassFiles.Single()));
            Assert.Null(core.Boards.Find("none"));
            Assert.Empty(core.Cfgs);
        }

        [Fact]
        public void NoBoardsFolderLoadsNothing()
        {
            var log = new ListLogger();
            // The temp folder has no Boards folder, so LoadBoards returns false and logs the
            // reason.
            Assert.False(new Core(log, Path.GetTempPath()).LoadBoards());
            Assert.True(log.Has("No board found"));
        }

        [Fact]
        public void TheShippedDriverCompilesAndItsSettingsGoByName()
        {
            var log = new ListLogger();
            BoardInfo b = Imu6(new Core(log, ProgramDir.Bin));
            BoardBase drv = BoardPlugin.Create(b.FullClassFiles, b.ClassName, log);
            Assert.Equal("1.0.0", drv.Version);
            Assert.True(log.Has("Using class 'NorraTia.Boards.Imu6' from"));

            BoardBase.SettingsBase s = drv.GetSettings();
            Assert.Same(s, drv.GetSettings());
            // Names come in declaration order and are property names, not Description text.
            Assert.Equal(new[] { "Interface", "ODRSelected", "AccelFSRSelected", "GyroFSRSelected", "IsAccelerometer", "IsGyroscope" }, s.GetProperties());
            Assert.Equal(typeof(BoardInterface), s.GetPropertyType("Interface"));
            Assert.Equal("Accelerometer", s.GetPropertyDescription("IsAccelerometer"));
            // Set accepts text that is converted to the property's type, here an enum and an int,
            // as well as values already typed, such as the bool below.
            s.Set("Interface", "SPI");
            s.Set("ODRSelected", "100");
            s.Set("IsGyroscope", false);
            object v;
            Assert.True(s.Get("Interface", out v));
            Assert.Equal(BoardInterface.SPI, v);
            s.Get("ODRSelected", out v);
            Assert.Equal(100, v);
            s.Get("IsGyroscope", out v);
            Assert.Equal(false, v);
            // An unknown name gives false from Get but an ArgumentException from Set.
            Assert.False(s.Get("Missing", out v));
            Assert.Throws<ArgumentException>(() => s.Set("Missing", 1));
        }

        [Fact]
        public void ClassesThatAreNoDriverOrDoNotCompileAreRefused()
        {
            var log = new ListLogger();
            // No source files: the named class comes from the program itself and is refused
            // because it does not derive from BoardBase.
            var e = Assert.Throws<Exception>(() => BoardPlugin.Create(new string[0], "NorraTia.FirmwareInfo", log));
            Assert.Equal("'NorraTia.FirmwareInfo' is not derived from 'BoardBase'", e.Message);

            string file = Path.GetTempFileName() + ".cs";
            // The unclosed brace makes compilation fail, which is both thrown and logged.
            File.WriteAllText(file, "public class Broken {");
            e = Assert.Throws<Exception>(() => BoardPlugin.Create(new[] { file }, "Broken", log));
            Assert.StartsWith("Plugin compile error", e.Message);
            Assert.True(log.Has("Compile error"));
        }

        [Fact]
        public void ASavedConfigurationLoadsAgain()
        {
            string dir = ProgramDir.Copy();
            var core = new Core(new ListLogger(), dir);
            BoardInfo b = Imu6(core);
            // Create also accepts a null logger.
            BoardBase.SettingsBase s = BoardPlugin.Create(b.FullClassFiles, b.ClassName, null).GetSettings();
            s.Set("Interface", BoardInterface.SPI);
            s.Set("AccelFSRSelected", 8);
            core.Cfgs.Add(new BoardCfg { Id = "front", Info = b, Settings = s });
            core.Cfgs.Save();

            var loaded = new Core(new ListLogger(), dir);
            Assert.True(loaded.LoadBoards());
            BoardCfg cfg = loaded.Cfgs.Single();
            Assert.Equal("front", cfg.Id);
            // The loaded configuration refers to the very BoardInfo that LoadBoards found.
            Assert.Same(loaded.Boards.Find("IMU6"), cfg.Info);
            Assert.Equal("1.0.0", cfg.ScriptVersion);
            foreach (var pn in s.GetProperties())
            {
                object saved, now;
                s.Get(pn, out saved);
                cfg.Settings.Get(pn, out now);
                // Values are compared through ToString, so only their text form has to survive
                // saving.
                Assert.Equal(saved.ToString(), now.ToString());
            }
        }

        [Fact]
        public void AConfigurationOfAMissingBoardIsLeftOut()
        {
            string dir = ProgramDir.Copy();
            // A saved section whose Board is unknown is dropped and logged, while LoadBoards still
            // succeeds.
            File.WriteAllText(Path.Combine(dir, Core.BOARDSDIR, Core.CFGSFILE), "[old]\nBoard=Gone\n");
            var log = new ListLogger();
            var core = new Core(log, dir);
            Assert.True(core.LoadBoards());
            Assert.Empty(core.Cfgs);
            Assert.True(log.Has("Configuration 'old' left out"));
        }

        [Fact]
        public void UniqueIdsTakeTheFirstFreeNumber()
        {
            var cfgs = new BoardCfgCollection(Path.GetTempFileName());
            Assert.Equal("IMU", cfgs.CreateUniqueId("IMU"));
            cfgs.Add(new BoardCfg { Id = "IMU" });
            cfgs.Add(new BoardCfg { Id = "IMU1" });
            // With "IMU" and "IMU1" taken, numbering goes on at 2; the bare id is returned while
            // it is free.
            Assert.Equal("IMU2", cfgs.CreateUniqueId("IMU"));
        }
    }
}
