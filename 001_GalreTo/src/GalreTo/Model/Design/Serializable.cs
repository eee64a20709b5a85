using System;
using System.IO;
using System.Xml.Serialization;

namespace GalreTo.Model
{
    /// <summary>
    /// Base of the design-time option classes (layouts, fonts and colors...) kept between sessions: the object is
    /// saved as XML in a file of the user's application data folder named after its type.
    /// </summary>
    /// <typeparam name="T">The option class.</typeparam>
    public abstract class Serializable<T> where T : Serializable<T>, new()
    {
        /// <summary>
        /// Gets the path of the file that holds the options.
        /// </summary>
        protected static string ConfigurationFilePath
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalreTo");
                return Path.Combine(folder, typeof(T).FullName + ".xml");
            }
        }

        /// <summary>
        /// Reads the saved options; new default options when none are saved or the file can't be read.
        /// </summary>
        public static T DeserializeFromConfiguration()
        {
            string path = ConfigurationFilePath;
            if (File.Exists(path))
            {
                try
                {
                    using (Stream stream = File.OpenRead(path))
                    {
                        T options = new XmlSerializer(typeof(T)).Deserialize(stream) as T;
                        if (options != null)
                            return options;
                    }
                }
                catch (InvalidOperationException)
                {
                }
                catch (IOException)
                {
                }
            }
            return new T();
        }

        /// <summary>
        /// Saves the options.
        /// </summary>
        public virtual void SerializeToConfiguration()
        {
            string path = ConfigurationFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Stream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, this);
            }
        }
    }
}
