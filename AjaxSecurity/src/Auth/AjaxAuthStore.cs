using System;
using System.IO;
using Newtonsoft.Json;

namespace AjaxSecurity.Auth
{
    /// <summary>
    /// Keeps the <see cref="AjaxAuthState"/> in one JSON file. It holds only what the state
    /// holds (refresh token, user id, e-mail, sign-in time), never a password.
    /// </summary>
    public class AjaxAuthStore
    {
        private readonly string _path;

        public AjaxAuthStore(string path)
        {
            _path = path;
        }

        /// <summary>The saved state, or null when there is none or the file can't be read.</summary>
        public AjaxAuthState Load()
        {
            try
            {
                if (!File.Exists(_path))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<AjaxAuthState>(File.ReadAllText(_path));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Writes the state, creating its folder first.</summary>
        public void Save(AjaxAuthState state)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(state, Formatting.Indented));
        }

        /// <summary>Removes the saved state; nothing happens when there is none.</summary>
        public void Clear()
        {
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }
        }
    }
}
