/*
 * Tests nubin2c from end to end by running the built program in a fresh temporary folder, then
 * checking the C source it writes, what it prints, and that failed runs create no files. The last
 * test calls Program.parse_command_line directly to check which argument lists it accepts. Each
 * test gets its own folder from new_folder, so tests do not share files.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;


namespace nubin2c {

    public class ProgramTests {

        // Starts the built nubin2c.dll as users run it, in the given folder, and returns what it printed.
        static string run(string folder, params string[] args) {
            // WorkingDirectory makes the relative file names in args resolve inside the test
            // folder; only standard output is redirected and returned, not standard error.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            // The dll is expected next to the test assembly, in AppContext.BaseDirectory.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "nubin2c.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            // Reading all output before WaitForExit keeps the child from blocking on a full pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Exit code 0 is required on every run, including the usage and missing-input cases
            // below.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        static string new_folder() {
            // The folder gets a unique name with the "nubin2c" prefix and is not deleted
            // afterwards.
            return Directory.CreateTempSubdirectory("nubin2c").FullName;
        }

        [Fact]
        public void converts_bytes_into_sixteen_values_a_line_over_an_older_output() {
            string folder = new_folder();
            byte[] input = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0xFF };
            File.WriteAllBytes(Path.Combine(folder, "data.bin"), input);
            // The 2000 characters are longer than the expected output, so any leftover tail would
            // break the line comparison if the older file were not fully replaced.
            File.WriteAllText(Path.Combine(folder, "logo.min.c"), new string('x', 2000));

            run(folder, "-o", "logo.min.c", "data.bin");

            // Splitting on "\r\n" requires CRLF line ends; the trailing line end yields the final
            // empty element.
            string[] lines = File.ReadAllText(Path.Combine(folder, "logo.min.c")).Split("\r\n");
            // Only the start and end of the header line are checked, so its middle text may vary.
            Assert.StartsWith("/* DO NOT MODIFY - This file was auto-generated ", lines[0]);
            Assert.EndsWith(" */", lines[0]);
            // For "logo.min.c" the name becomes logo_min, which drops ".c" and turns the inner dot
            // into an underscore. 17 bytes give one full line of 16 values ending in a comma, then
            // 0xFF alone with no comma.
            Assert.Equal(new[] {
                "",
                "/* Contents of file data.bin */",
                "const long int logo_min_size = 17;",
                "const unsigned char logo_min[17] = {",
                "    0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F,",
                "    0xFF",
                "};",
                ""
            }, lines[1..]);
        }

        [Fact]
        public void empty_input_declares_an_array_of_size_zero_with_no_elements() {
            string folder = new_folder();
            File.WriteAllBytes(Path.Combine(folder, "empty.bin"), new byte[0]);

            run(folder, "-o", "empty.c", "empty.bin");

            string[] lines = File.ReadAllText(Path.Combine(folder, "empty.c")).Split("\r\n");
            // lines[3..] skips the header, the blank line and the contents comment; with no
            // elements the closing brace keeps the four-space indent.
            Assert.Equal(new[] { "const long int empty_size = 0;", "const unsigned char empty[0] = {", "    };", "" }, lines[3..]);
        }

        [Fact]
        public void malformed_command_prints_usage_and_writes_nothing() {
            string folder = new_folder();

            // Without an input file name the command is malformed.
            string output = run(folder, "-o", "out.c");

            Assert.Equal(Environment.NewLine + "Usage: nubin2c -o <output file> <input file>" + Environment.NewLine, output);
            // Passing requires the folder to hold no files, output file included.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void missing_input_is_reported_by_name_and_writes_nothing() {
            string folder = new_folder();

            string output = run(folder, "-o", "out.c", "missing.bin");

            // Only a substring is checked, so other printed text is allowed.
            Assert.Contains("Could not find input file missing.bin", output);
            Assert.Empty(Directory.GetFiles(folder));
        }

        /// <summary>
        /// The first three values are the expected result and names; the rest form the argument
        /// list, and the input name may come before "-o". Extra or repeated arguments and missing
        /// parts are all rejected.
        /// </summary>
        [Theory]
        [InlineData(true, "out.c", "in.bin", "-o", "out.c", "in.bin")]
        [InlineData(true, "out.c", "in.bin", "in.bin", "-o", "out.c")]
        [InlineData(false, "", "", "-o", "out.c", "in.bin", "more")]
        [InlineData(false, "", "", "-o", "out.c", "-o")]
        [InlineData(false, "", "", "in.bin", "-o")]
        [InlineData(false, "", "", "in.bin", "other.bin")]
        [InlineData(false, "", "", "in.bin")]
        [InlineData(false, "", "", "-o", "out.c")]
        [InlineData(false, "", "")]
        public void parse_command_line_needs_one_output_and_one_input(bool valid, string output_name, string input_name, params string[] args) {
            string output_file_name = "";
            string input_file_name = "";

            bool valid_command = Program.parse_command_line(args, ref output_file_name, ref input_file_name);

            Assert.Equal(valid, valid_command);
            // Names are compared only for valid commands, since nothing is required of them
            // otherwise.
            if (valid) {
                Assert.Equal(output_name, output_file_name);
                Assert.Equal(input_name, input_file_name);
            }
        }
    }
}
