/*
 * Stores named sections of "index value" lines in a text file and reads or edits single values by
 * section and index, optionally encrypting each line with a password. Every read goes through
 * ReadFile, which parses ReadAllLines output into a section-to-lines dictionary; every edit builds
 * the new lines for one section and passes them to UpdateValue, which reads the dictionary again,
 * swaps that section in, and has SaveFile rewrite the whole file through WriteAllLines. Lookups
 * compare the first INDEX_SPLIT-separated token of a line with the index, and the value is the
 * rest of the line after that token and one separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace VehicleControl
{
    public class SectionScript
    {
        // The character used to split data in the value
        public char INDEX_SPLIT = ' ';

        // How many lines before the next section starts
        public int LINES_BETWEEN_SECTIONS = 2;

        //The text used when the section data begins
        public string SECTION_START = "{";

        //The text used when the section data ends
        public string SECTION_END = "}";


        private bool DataLoaded = false;

        /// <summary>
        /// Holds the dictionary last parsed by ReadFile; SaveFile, Reload and Reset clear it.
        /// </summary>
        private Dictionary<string, string[]> CurrentData = new Dictionary<string, string[]>();

        #region Constructors
        /// <summary>
        /// A null password means lines are read and written as plain text; otherwise every line
        /// goes through Security with it.
        /// </summary>
        public SectionScript(string file, string password = null)
        {
            this.path = file;

            _password = password;
        }
        #endregion

        #region Reload File
        /// <summary>
        /// Drops the parsed data so the next ReadFile parses the file again.
        /// </summary>
        public void Reload()
        {
            DataLoaded = false;
            CurrentData.Clear();
        }
        #endregion

        #region Is Found
        public bool FoundFile()
        {
            bool FileFound = true;

            if (!File.Exists(path))
                FileFound = false;

            return FileFound;
        }
        #endregion

        #region File Creation
        public void CreateFile()
        {
            if (FoundFile()) return;
            // File.Create returns an open stream; disposing it at once releases the handle so
            // later readers and writers can open the file.
            File.Create(path).Dispose();
        }

        #endregion

        #region Value Changing
        /// <summary>
        /// Setter only: writes through SetValue, rewriting the file.
        /// </summary>
        public string this[string section, string index]
        {
            set { SetValue(section, index, value); }
        }

        /// <summary>
        /// Getter only; with create true a missing index is also written to the file with result as
        /// its value.
        /// </summary>
        public string this[string section, string name, string result, bool create = false]
        {
            get { return create ? GetValueCreate(section, name, result) : GetValue(section, name, result); }
        }
        #endregion

        #region Data Retrieval
        /// <summary>
        /// Works on a copy of ReadFile's dictionary and returns def when the section is absent,
        /// otherwise that section's stored lines.
        /// </summary>
        public string[] GetLines(string section, string[] def)
        {
            string[] Data = def;
            Dictionary<string, string[]> reader = new Dictionary<string, string[]>(ReadFile());
            if (reader.ContainsKey(section))
            {
                foreach (KeyValuePair<string, string[]> lines in reader)
                {
                    if (lines.Key.Equals(section))
                        Data = lines.Value;
                }
            }
            return Data;
        }
        #endregion
        #region Value Setting
        public void SetValue<T>(string section, string index, T value)
        {
            // E.g. index "Speed" and value 10 give the line "Speed 10"; the value becomes text
            // through string concatenation.
            string line = index + INDEX_SPLIT.ToString() + value;

            List<string> lines = new List<string>(GetLines(section, new string[0]));

            bool found = false;

            if (lines.Contains(line) || DoesIndexExist(section, index))
            {
                for (int i = 0; i < lines.Count(); i++)
                {
                    string[] data = lines[i].Split(INDEX_SPLIT);
                    // Every line whose first token is index is overwritten, so duplicates all end
                    // up with the same new line; with no match the line is appended to the end of
                    // the section.
                    if (lines[i].Equals(line) || data[0].Equals(index))
                    {
                        found = true;
                        lines[i] = line;
                    }
                }
            }
            if (!found)
                lines.Add(line);

            // The section is written even if it did not exist before, which creates it in the
            // file.
            UpdateValue(section, lines.ToArray());
        }

        public void SetValue(string section, string index, string value)
        {
            string line = index + INDEX_SPLIT.ToString() + value;

            List<string> lines = new List<string>(GetLines(section, new string[0]));

            bool found = false;

            if (lines.Contains(line) || DoesIndexExist(section, index))
            {
                for (int i = 0; i < lines.Count(); i++)
                {
                    string[] data = lines[i].Split(INDEX_SPLIT);
                    if (lines[i].Equals(line) || data[0].Equals(index))
                    {
                        found = true;
                        lines[i] = line;
                    }
                }
            }
            if (!found)
                lines.Add(line);

            UpdateValue(section, lines.ToArray());
        }
        #endregion
        #region File Deletion

        public void Delete()
        {
            // Errors from File.Delete are only logged to debug output, never rethrown.
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
        }
        #endregion
        #region Value Retrieval
        /// <summary>
        /// Writes value under index when it is missing and returns it; when present, returns the
        /// stored text and leaves the file unchanged.
        /// </summary>
        public string GetValueCreate(string section, string index, string value)
        {
            if (!DoesIndexExist(section, index))
            {
                SetValue(section, index, value);
                return value;
            }
            else
            {
                return GetValue(section, index, value);
            }
        }

        /// <summary>
        /// The default is stored as its ToString text, and a stored value is converted back to T by
        /// GetValue&lt;T&gt;.
        /// </summary>
        public T GetValueCreate<T>(string section, string index, T result)
        {
            if (!DoesIndexExist(section, index))
            {
                SetValue(section, index, result);
                return result;
            }
            else
            {
                return GetValue(section, index, result);
            }
        }

        /// <summary>
        /// Returns result when the section or index is missing or conversion fails; otherwise the
        /// first matching line's value converted to T.
        /// </summary>
        public T GetValue<T>(string section, string index, T result)
        {
            List<string> lines = new List<string>(GetLines(section, new string[0]));

            if (DoesIndexExist(section, index))
            {
                for (int i = 0; i < lines.Count(); i++)
                {
                    string[] data = lines[i].Split(INDEX_SPLIT);
                    if (data[0].Equals(index))
                    {
                        string value = lines[i];

                        // Strips the index and one separator one character at a time; e.g. "Speed
                        // 10" loses 6 characters and leaves "10".
                        for (int c = 0; c < data[0].Length + 1; c++)
                        {

                            value = value.Substring(1);

                        }

                        // When the text already is a T, as for string, it is returned as is; enums
                        // go through Enum.Parse, which takes a name or a number, and other types
                        // through Convert.ChangeType.
                        if (value is T)
                        {
                            return (T)((object)value);
                        }
                        try
                        {
                            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T));
                        }
                        catch (Exception)
                        {
                            return result;
                        }


                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the generic overload, this loop does not stop at a match, so with duplicate
        /// indexes the last matching line's value is returned.
        /// </summary>
        public string GetValue(string section, string index, string result)
        {
            List<string> lines = new List<string>(GetLines(section, new string[0]));

            if (DoesIndexExist(section, index))
            {
                for (int i = 0; i < lines.Count(); i++)
                {
                    string[] data = lines[i].Split(INDEX_SPLIT);
                    if (data[0].Equals(index))
                    {
                        string value = lines[i];

                        for (int c = 0; c < data[0].Length + 1; c++)
                        {

                            value = value.Substring(1);

                        }

                        result = value;
                    }
                }
            }

            return result;
        }

        #endregion

        #region Checkers
        /// <summary>
        /// Matches on the first token only, so index "Speed" does not match the line "Speeds 3".
        /// </summary>
        public bool DoesIndexExist(string section, string index)
        {
            List<string> lines = new List<string>(GetLines(section, new string[0]));

            bool FoundIndex = false;


                for (int i = 0; i < lines.Count(); i++)
                {
                    string[] data = lines[i].Split(INDEX_SPLIT);

                    if (data[0].Equals(index))
                        FoundIndex = true;
                }

            return FoundIndex;
        }

        /// <summary>
        /// Counts lines whose first token equals index; two or more give true.
        /// </summary>
        public bool HasDuplicates(string section, string index)
        {
            List<string> lines = new List<string>(GetLines(section, new string[0]));

            int duplicates = 0;

            foreach (string line in lines)
            {

                string[] data = line.Split(INDEX_SPLIT);

                if (data[0].Equals(index))
                {
                    duplicates++;
                }
            }

            if (duplicates > 1)
                return true;

            return false;
        }
        #endregion

        #region Encryption
        /// <summary>
        /// Reads with the current password (null for plain text), then rewrites every line under
        /// the new one; a failure while reading is logged and nothing is written.
        /// </summary>
        public void Encrypt(string password)
        {
            try
            {
                Dictionary<string, string[]> data = ReadFile();
                this._password = password;
                SaveFile(data);
            }
            catch (Exception ex)
            {
                Console.WriteLine("OpenData: Encrypting File " + path + " FAILED!");
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Reads the lines decrypted with password, then clears the password so SaveFile writes
        /// them back as plain text.
        /// </summary>
        public void Decrypt(string password)
        {
            try
            {
                this._password = password;

                Dictionary<string, string[]> data = ReadFile();

                this._password = null;

                SaveFile(data);
            }
            catch (Exception ex)
            {
                Console.WriteLine("OpenData: Decrypting File " + path + " FAILED!");
                Console.WriteLine(ex.ToString());
            }

        }

        #endregion

        #region File Changes
        /// <summary>
        /// Removes only the first line with this index, then rewrites the section; an absent
        /// section is created empty.
        /// </summary>
        public void RemoveValue(string section, string index)
        {
            List<string> lines = new List<string>(GetLines(section, new string[0]));

            for (int i = 0; i < lines.Count(); i++)
            {
                string[] data = lines[i].Split(INDEX_SPLIT);
                if (data[0].Equals(index))
                {
                    lines.RemoveAt(i);
                    break;
                }
            }

            UpdateValue(section, lines.ToArray());

        }





        /// <summary>
        /// Truncates the file through Reset, then writes each line, encrypted on its own when a
        /// password is set; a line that fails to encrypt is logged and left out, and errors opening
        /// or writing the file are logged, not thrown.
        /// </summary>
        public void WriteAllLines(string[] lines)
        {

            Reset();

            try
            {
                StreamWriter w = new StreamWriter(path);

                foreach (string line in lines)
                {
                    try
                    {
                        string text = line;
                        if (_password != null)
                        {
                            // Each line becomes its own Base64 string, so line breaks still
                            // separate entries in the encrypted file.
                            text = Security.EncryptString(text, this._password);
                        }
                        w.WriteLine(text);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                w.Close();

            }

            catch (Exception ex)
            {
                Debug.WriteLine("OpendData: Failed To Save File " + path);
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Re-reads the file, replaces or adds this one section, and saves the whole dictionary, so
        /// other sections are written back as read.
        /// </summary>
        public void UpdateValue(string section, string[] value)
        {
            Dictionary<string, string[]> data = ReadFile();
            if (data.ContainsKey(section))
                data.Remove(section);

            data.Add(section, value);
            SaveFile(data);
        }
        #endregion
        #region Value Conversions
        /// <summary>
        /// Names come from the parsed dictionary, without SECTION_START or SECTION_END.
        /// </summary>
        public List<string> GetAllSections()
        {
            List<string> list = new List<string>();
            Dictionary<string, string[]> data = ReadFile();
            foreach (KeyValuePair<string, string[]> item in data)
            {
                list.Add(item.Key);
            }
            return list;
        }
        /// <summary>
        /// Splits a line into (index, rest); e.g. "Speed 10" gives ("Speed", "10"), and "Name my
        /// car" gives ("Name", "my car") because only the first separator is consumed.
        /// </summary>
        public Tuple<string, string> ConvertToData(string text)
        {
            string[] splitted = text.Split(INDEX_SPLIT);
            string data = text;
            for (int i = 0; i < splitted[0].Length + 1; i++)
            {
                data = data.Substring(1);

            }
            return new Tuple<string, string>(splitted[0], data);
        }

        public List<Tuple<string, string>> GetSectionData(string section)
        {
            List<Tuple<string, string>> list = new List<Tuple<string, string>>();

            Dictionary<string, string[]> data = ReadFile();
            foreach (KeyValuePair<string, string[]> lines in data)
            {
                if (lines.Key.Equals(section))
                {
                    foreach (string line in lines.Value)
                    {
                        list.Add(ConvertToData(line));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the raw stored lines, index and value together, or an empty list for an absent
        /// section.
        /// </summary>
        public List<string> GetSectionDataLines(string section)
        {
            List<string> list = new List<string>();

            Dictionary<string, string[]> data = ReadFile();
            foreach (KeyValuePair<string, string[]> lines in data)
            {
                if (lines.Key.Equals(section))
                {
                    list.AddRange(lines.Value);
                }
            }
            return list;
        }

        public List<string> GetAllDataLines()
        {
            List<string> list = new List<string>();

            Dictionary<string, string[]> data = ReadFile();
            foreach (KeyValuePair<string, string[]> lines in data)
            {
                foreach (string line in lines.Value)
                {
                    list.Add(line);
                }

            }
            return list;
        }

        /// <summary>
        /// Section names are listed without SECTION_START or SECTION_END, each followed by its
        /// lines and LINES_BETWEEN_SECTIONS blank strings.
        /// </summary>
        public List<string> GetAllData()
        {
            List<string> allData = new List<string>();

            Dictionary<string, string[]> data = ReadFile();
            foreach (KeyValuePair<string, string[]> lines in data)
            {
                allData.Add(lines.Key);

                foreach (string line in lines.Value)
                {
                    allData.Add(line);
                }

                // The amount of empty spaces bewteen sections
                for (int i = 0; i < LINES_BETWEEN_SECTIONS; i++)
                {
                    allData.Add("");
                }
            }
            return allData;
        }
        #endregion
        #region File Editing
        /// <summary>
        /// Writes each section as a header line, its data lines, a closing line and
        /// LINES_BETWEEN_SECTIONS blank lines; e.g. {"Car": ["Speed 10"]} becomes "{Car", "Speed
        /// 10", "}", "", "".
        /// </summary>
        public void SaveFile(Dictionary<string, string[]> data)
        {
            List<String> lines = new List<String>();
            foreach (KeyValuePair<string, string[]> entry in data)
            {
                List<string> dataLines = new List<string>();

                // An empty section becomes the single line "{Car}" with no blank lines after it,
                // which ReadFile recognizes by the closing text on the same line.
                if (entry.Value.Length == 0)
                {
                    dataLines.Add(SECTION_START + entry.Key + SECTION_END);
                }
                else
                {


                    dataLines.Add(SECTION_START + entry.Key);

                    foreach (string line in entry.Value)
                    {
                        dataLines.Add(line);
                    }

                    // Make sure data in the content area is forced to go to a new line

                    dataLines.Add(SECTION_END);


                    for (int i = 0; i < LINES_BETWEEN_SECTIONS; i++)
                    {
                        dataLines.Add("");
                    }
                }

                lines.AddRange(dataLines.ToArray());
            }
            WriteAllLines(lines.ToArray());

            // Clears the parsed data so the next ReadFile reflects what was just written.
            DataLoaded = false;
            CurrentData.Clear();
        }

        /// <summary>
        /// Blank lines are skipped, a line starting with SECTION_START opens a section, a line
        /// starting with SECTION_END closes it with the lines gathered since, and any other line is
        /// data. Index names therefore must not begin with SECTION_START or SECTION_END. A section
        /// name appearing twice makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, string[]> ReadFile()
        {
            if (DataLoaded)
                return CurrentData;

            Dictionary<string, string[]> data = new Dictionary<string, string[]>();

            string section = "";
            List<string> sectionLines = new List<string>();

            foreach (string line in ReadAllLines())
            {
                if (string.IsNullOrEmpty(line))
                    continue;

                if (line.StartsWith(SECTION_START))
                {
                    // Removes one character, so SECTION_START is taken to be a single character.
                    section = line.Substring(1);

                    // One-line form such as "{Car}": the trailing character is removed, giving
                    // section "Car" with no lines.
                    if (line.EndsWith(SECTION_END) && !section.Contains(SECTION_START))
                    {
                        section = section.Remove(section.Length - 1, 1);
                        data.Add(section, sectionLines.ToArray());
                        sectionLines.Clear();
                    }
                }
                else if (line.StartsWith(SECTION_END))
                {
                    data.Add(section, sectionLines.ToArray());
                    sectionLines.Clear();
                }
                else
                {
                    sectionLines.Add(line);
                }
            }

            CurrentData = data;

            return data;
        }

        private string path = "";
        private string _password = null;
        /// <summary>
        /// Returns the lines, decrypted one by one when a password is set. A line that fails to
        /// decrypt throws InvalidDataException to the caller; any other error, such as a missing
        /// file, is only logged and the lines read so far are returned, e.g. an empty array.
        /// </summary>
        public string[] ReadAllLines()
        {


            List<String> strings = new List<String>();
            try
            {
                StreamReader r = new StreamReader(path);
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    try
                    {
                        if (_password != null)
                        {
                            line = Security.DecryptString(line, this._password);
                        }
                        strings.Add(line);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        r.Close();
                        throw new InvalidDataException("OpenData: Failed To Decrypt File " + path, ex);
                    }
                }
                r.Close();

            }
            catch (Exception ex) when (!(ex is InvalidDataException))
            {
                Debug.WriteLine("OpenData: Failed To Read File " + path);
                Debug.WriteLine(ex);
            }
            return strings.ToArray();
        }
        #endregion
        #region File Reset
        /// <summary>
        /// Clears the parsed data and truncates an existing file to zero length; a missing file
        /// stays missing, and IO errors are only logged.
        /// </summary>
        public void Reset()
        {
            DataLoaded = false;
            CurrentData.Clear();

            try
            {
                if (!FoundFile()) return;

                StreamWriter w = new StreamWriter(path);
                w.Write("");
                w.Close();

            }
            catch (IOException ex)
            {
                Debug.WriteLine("OpenData: Failed To Reset File " + path);
                Debug.WriteLine(ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Encrypts and decrypts single strings with Rijndael in CBC mode, producing or taking Base64
    /// text; the key comes from PasswordDeriveBytes over the pass phrase alone and the IV from
    /// initVector, so equal text and pass phrase always give equal output, which lets DecryptString
    /// rebuild the same key and IV.
    /// </summary>
    public class Security
    {
        private const string initVector = "pagementake19216";
        private const int keysize = 256;
        public static string EncryptString(string plainText, string passPhrase)
        {
            byte[] initVectorBytes = System.Text.Encoding.UTF8.GetBytes(Security.initVector);
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(passPhrase, null);
            // 256 / 8 = 32 key bytes, a 256-bit key.
            byte[] keyBytes = password.GetBytes(Security.keysize / 8);
            System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged();
            symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;

            System.Security.Cryptography.ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(cipherTextBytes);
        }
        public static string DecryptString(string cipherText, string passPhrase)
        {
            byte[] initVectorBytes = System.Text.Encoding.UTF8.GetBytes(Security.initVector);
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
            System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(passPhrase, null);
            byte[] keyBytes = password.GetBytes(Security.keysize / 8);
            System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged();
            symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;

            System.Security.Cryptography.ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(cipherTextBytes);
            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
            // Padded plaintext is never longer than the ciphertext, so this buffer is large
            // enough; decryptedByteCount gives the real length used below.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
    }
}
