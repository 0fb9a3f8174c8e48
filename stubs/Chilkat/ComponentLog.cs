/*
 * Part of the stand-in for the Chilkat .NET component: the per-object error log behind
 * LastErrorText, LastErrorXml and DebugLogFilePath. Each call clears the errors of the call
 * before; every line is also appended to the debug log file when a path is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Chilkat
{
    internal class ComponentLog
    {
        private readonly object lockObject = new object();
        private readonly List<string> errors = new List<string>();
        private string methodName = "None";

        public string DebugLogFilePath { get; set; }

        public void Begin(string method)
        {
            lock (lockObject)
            {
                this.methodName = method;
                this.errors.Clear();
            }
            this.Write(method);
        }

        public void Info(string line)
        {
            this.Write("  " + line);
        }

        public void Error(string line)
        {
            lock (lockObject)
            {
                this.errors.Add(line);
            }
            this.Write("  error: " + line);
        }

        public string Text
        {
            get
            {
                lock (lockObject)
                {
                    return string.Join("\r\n", this.errors);
                }
            }
        }

        /// <summary>
        /// The errors of the last call, one error element each, under an element named for the call.
        /// </summary>
        public string Xml
        {
            get
            {
                lock (lockObject)
                {
                    var root = new XElement(this.methodName);
                    foreach (var error in this.errors)
                    {
                        root.Add(new XElement("error", error));
                    }
                    return root.ToString();
                }
            }
        }

        private void Write(string line)
        {
            var path = this.DebugLogFilePath;
            if (string.IsNullOrEmpty(path))
                return;

            lock (lockObject)
            {
                try
                {
                    File.AppendAllText(path, String.Format("{0:O} {1}\r\n", DateTime.Now, line));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
