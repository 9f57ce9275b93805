/*
 * Drives an external command-line tool to upload firmware, list images and reset a device over a
 * serial port. Each call builds an argument string and starts the tool hidden, with its output
 * redirected. It then scans standard output for a line containing "response: {" and collects
 * everything after it as the JSON reply. ListImages deserializes that reply, ignoring case, into
 * an image list.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using LibEvremex.McuBoot.Exceptions;
using LibEvremex.McuBoot.Model;
using LibEvremex.Serial;
using ImageListResponse = LibEvremex.McuBoot.Model.ImageListResponse;

namespace LibEvremex.McuBoot
{
    public class McuMgrClient
    {
        /// <summary>
        /// Both paths are relative, so they depend on the current directory of this process.
        /// </summary>
        private const string WorkingDirectory = @"McuBoot\Resources";
        private const string PathToBinary = @"McuBoot\Resources\mcumgr-client.exe";

        private readonly ProcessStartInfo _processStartInfo = new ProcessStartInfo
        {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = PathToBinary,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = WorkingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardInput = false,
                RedirectStandardError = true
        };


        public void Upload(in Win32SerialPort port, in string filepath)
        {
            // Double quotes are backslash-escaped so the path stays one quoted argument; a null
            // path gives an empty quoted argument.
            var escapedFilepath = filepath?.Replace("\"", "\\\"");
            // The reply text that Run returns is not used here.
            Run($"--device {port.Identifier} upload \"{escapedFilepath}\"");
        }

        public ImageListResponse ListImages(in Win32SerialPort port)
        {
            var response = Run($"--device {port.Identifier} list");

            // A run with no marker line returns "", which fails to parse and surfaces as
            // ResponseDeserializationFailedException.
            return DeserializeAs < ImageListResponse >(in response);
        }

        public void Reset(in Win32SerialPort port)
        {
            Run($"--device {port.Identifier} reset");
        }

        private string Run(string arguments)
        {
            // Overwrites the Arguments of the one shared start-info object before each start.
            _processStartInfo.Arguments = arguments;

            var buffer = new StringBuilder(256);
            // Set once the marker line is seen; from then on every later line is appended as it
            // is.
            var mightBeResponse = false;

            using (var process = Process.Start(_processStartInfo))
            {
                if (process is null)
                {
                    throw new ProcessFailedException(_processStartInfo);
                }

                // Starts asynchronous reading of standard error with no handler attached, draining
                // that redirected stream while standard output is read.
                process.BeginErrorReadLine();

                while (!process.StandardOutput.EndOfStream)
                {
                    try
                    {
                        var line = process.StandardOutput.ReadLine();

                        if (line is null)
                        {
                            continue;
                        }

                        if (mightBeResponse)
                        {
                            buffer.Append(line);
                            continue;
                        }

                        // Only "{" from the marker line is kept. A reply of "response: {",
                        // "\"images\": [...]" and "}" therefore becomes "{\"images\": [...]}",
                        // with lines joined without newlines.
                        if (!line.Contains("response: {"))
                        {
                            continue;
                        }

                        buffer.Clear();
                        buffer.Append('{');
                        mightBeResponse = true;
                    }
                    catch
                    {
                        // Any read error becomes this exception, without the original attached as
                        // an inner exception.
                        throw new ResponseBufferingFailedException();
                    }
                }
            }

            // Returns an empty string when no marker line appeared.
            return buffer.ToString();
        }

        private static T DeserializeAs < T >(in string response)
        {
            // Names match regardless of case, so an "images" key fills Images, and trailing commas
            // in the tool's output are accepted.
            var options = new JsonSerializerOptions
            {
                    PropertyNameCaseInsensitive = true,
                    AllowTrailingCommas = true
            };

            try
            {
                return JsonSerializer.Deserialize < T >(response, options);
            }
            catch (Exception exception)
            {
                // Wraps every parse failure, including an empty reply, with the raw text and
                // target type.
                throw new ResponseDeserializationFailedException(response, typeof(T), exception);
            }
        }
    }
}
