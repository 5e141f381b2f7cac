/*
 * Turns a binary file into C source that holds its bytes as a constant array. Main gets both file
 * names from parse_command_line, which fills them through ref parameters and reports whether the
 * arguments are usable. It then writes a header comment, a size constant and an initializer with
 * one hex literal per input byte. A bad command line prints the usage, and a missing input prints
 * a message; neither writes output.
 */
using System;
using System.IO;
using System.Text;


namespace nubin2c {

    class Program {

        static void Main(string[] args) {

            string output_file_name = "";
            string input_file_name = "";

            bool valid_command = parse_command_line(args, ref output_file_name, ref input_file_name);

            if (!valid_command) {
                System.Console.WriteLine();
                System.Console.WriteLine("Usage: nubin2c -o <output file> <input file>");
            }
            else if (File.Exists(input_file_name)) { 

                using FileStream file = File.Open(input_file_name, FileMode.Open, FileAccess.Read, FileShare.None);
                using FileStream target = File.Open(output_file_name, FileMode.Create, FileAccess.Write, FileShare.None);

                FileInfo inputInfo = new FileInfo(input_file_name);
                FileInfo targetInfo = new FileInfo(output_file_name);

                // The output was just created or truncated above, so its last write time stands
                // for the generation time; Convert.ToString formats it in the current culture.
                DateTime timestamp = targetInfo.LastWriteTime;

                string timestring = Convert.ToString(timestamp);

                // GetBytes does not prepend the byte-order mark, so the output starts directly
                // with the comment text.
                UTF8Encoding encoding = new UTF8Encoding(true);
                byte[] bytestring;

                bytestring = encoding.GetBytes("/* DO NOT MODIFY - This file was auto-generated " + timestring + " */" + "\r\n\r\n");
                target.Write(bytestring, 0, bytestring.Length);
                
                bytestring = encoding.GetBytes("/* Contents of file " + inputInfo.Name + " */" + "\r\n");
                target.Write(bytestring, 0, bytestring.Length);

                // Both identifiers come from the output name with its last extension dropped and
                // dots turned into underscores; output logo.bin.h and a 300-byte input give
                // logo_bin_size = 300 and logo_bin[300].
                timestring = "const long int " + Path.GetFileNameWithoutExtension(output_file_name) + "_size = " + inputInfo.Length + ";\r\n";
                timestring = timestring.Replace('.', '_');
                bytestring = encoding.GetBytes(timestring);
                target.Write(bytestring, 0, bytestring.Length);

                timestring = "const unsigned char " + Path.GetFileNameWithoutExtension(output_file_name) +"[" + inputInfo.Length + "] = {\r\n    ";
                timestring = timestring.Replace('.', '_');
                bytestring = encoding.GetBytes(timestring);
                target.Write(bytestring, 0, bytestring.Length);

                byte[] readByte;
                for (int i = 0; i < inputInfo.Length; i++) {
                    // Each pass gets a fresh zeroed one-byte buffer, and Read's count is
                    // discarded, so a byte not delivered is written as 0x00. BitConverter.ToString
                    // renders one byte as two uppercase hex digits, e.g. 10 becomes 0A.
                    readByte = encoding.GetBytes("\0");
                    _ = file.Read(readByte, 0, 1);
                    timestring = BitConverter.ToString(readByte);
                    bytestring = encoding.GetBytes("0x" + timestring);
                    target.Write(bytestring, 0, bytestring.Length);
                    // Every byte but the last gets a comma, and after each sixteenth (i = 15, 31,
                    // ...) the line breaks and indents. A 17-byte input ends with the 17th byte
                    // alone on a line, then CRLF. An empty input skips the loop, leaving an empty
                    // initializer.
                    if (i < (inputInfo.Length - 1)) {
                        if (i % 16 == 15) {
                            bytestring = encoding.GetBytes(",\r\n    ");
                            target.Write(bytestring, 0, bytestring.Length);
                        }
                        else {
                            bytestring = encoding.GetBytes(", ");
                            target.Write(bytestring, 0, bytestring.Length);
                        }
                    }
                    else {
                        bytestring = encoding.GetBytes("\r\n");
                        target.Write(bytestring, 0, bytestring.Length);
                    }
                }
                bytestring = encoding.GetBytes("};\r\n");
                target.Write(bytestring, 0, bytestring.Length);

                target.Close();
                file.Close();

            }
            else {
                System.Console.WriteLine("\r\nCould not find input file {0:G}", input_file_name);
            }
        }
        public static bool parse_command_line(string[] args, ref string output_file_name, ref string input_file_name) {
            // The option bit marks that -o was seen and the input bit marks that the input name
            // was seen; both must be set.
            uint flag_option = (1 << 1);
            uint flag_input = (1 << 0);
            uint flag_required = flag_option | flag_input;
            uint flag_found = 0;

            bool valid_command;

            // A valid call uses at most three arguments: -o, its name and the input name.
            if (args.Length > 3) {
                valid_command = false;
            }
            else {
                valid_command = true;
                for (int i = 0; i < args.Length; i++) {
                    switch (args[i]) {
                        case "-o":
                            // A second -o, or -o as the last argument, rejects the command;
                            // otherwise the next argument is consumed as the output name, even if
                            // it starts with a dash.
                            if ((flag_found & flag_option) == 0 && i + 1 < args.Length) {
                                output_file_name = args[i + 1];
                                i++;
                                flag_found |= flag_option;
                            } else
                                valid_command = false;
                            break;
                        default:
                            // Any other argument is the input name, and a second one rejects the
                            // command; order is free, so input -o out also parses.
                            if ((flag_found & flag_input) == 0) {
                                input_file_name = args[i];
                                flag_found |= flag_input;
                            }
                            else
                                valid_command = false;
                            break;
                    }
                    if (valid_command == false)
                        break;
                }
                // Both bits are required: -o out alone leaves flag_found at 2 against 3, and no
                // arguments leave it at 0.
                if (valid_command == true)
                    if (flag_found != flag_required)
                        valid_command = false;
            }
            return valid_command;
        }
    }
}
