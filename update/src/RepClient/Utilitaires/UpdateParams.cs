/*
 * Carries the updater's settings between processes: XmlSerializer turns an instance into a UTF-8
 * XML string, which is then Base64-encoded so it fits in a single command-line argument or in one
 * line of a temporary file, and GetFrom reverses both steps. Every setting is a public field or a
 * read/write property because XmlSerializer only round-trips those.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace RepClient.Utilitaires
{
    [Serializable]
    public class UpdateParams
    {
        public enum ExecutingMethod { FrontEnd, Console, Service };

        public ExecutingMethod ExeMode;

        /// <summary>
        /// Array view over Patches: the getter returns a copy of the list, and the setter clears
        /// the list and adds the given items, so a null value makes AddRange throw.
        /// </summary>
        public string[] Patcher
        {
            get
            {
                return Patches.ToArray();
            }
            set
            {
                Patches.Clear();
                Patches.AddRange(value);
            }
        }

        // Important : toutes les donnees sont "publiques"
        public string WorkingDir = "";

        // UpdateParams pour le FrontEnd
        public string ExeFullFile = "";

        // UpdateParams pour le Service
        public string ServiceName = "";

        // UpdateParams pour la console
        public string ConfFile = "";

        // Generique
        public int ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;

        // Auto-connexion
        public string Host = "";
        public int Port = 3000;
        public string User = "";
        public string Password = "";

        public List<string> Patches = new List<string>();

        /// <summary>
        /// XmlSerializer needs this constructor and runs the field initializers first, so ProcessId
        /// briefly holds the updater's own id before the serialized value replaces it.
        /// </summary>
        public UpdateParams() { }

        public string CreateParams()
        {
            StringWriter stWriter = new StringWriter();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UpdateParams));
                serializer.Serialize(stWriter, this);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(stWriter.GetStringBuilder().ToString()));
            }
            finally
            {
                stWriter.Close();
            }
        }

        /// <summary>
        /// Reads only the first line, which holds everything because SaveIntoArgsFile writes the
        /// Base64 payload with no line breaks.
        /// </summary>
        public static UpdateParams ReadFromArgsFile(string Filename)
        {
            StreamReader stReader = new StreamReader(Filename, System.Text.Encoding.UTF8);
            try
            {
                return GetFrom(stReader.ReadLine());
            }
            finally
            {
                stReader.Close();
            }
        }

        /// <summary>
        /// Returns the path of a new temporary file that holds the payload and that the caller then
        /// owns; if writing fails, the file is deleted and the exception is rethrown.
        /// </summary>
        public string SaveIntoArgsFile()
        {
            string Filename = System.IO.Path.GetTempFileName();
            try
            {
                StreamWriter stWriter = new StreamWriter(Filename, false, System.Text.Encoding.UTF8);
                try
                {
                    stWriter.Write(CreateParams());
                }
                finally
                {
                    stWriter.Close();
                }
            }
            catch (Exception ex)
            {
                File.Delete(Filename);
                throw ex;
            }
            return Filename;
        }

        public static UpdateParams GetFrom(string args)
        {
            StringReader stReader = new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(args)));
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UpdateParams));
                return (UpdateParams)serializer.Deserialize(stReader);
            }
            finally
            {
                stReader.Close();
            }
        }
    }
}
