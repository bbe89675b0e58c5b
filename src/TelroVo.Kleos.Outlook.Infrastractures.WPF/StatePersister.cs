/*
 * Keeps a dictionary from keys to JSON texts in memory. The constructor loads it once from an
 * AES-encrypted file in the roaming application data folder, and the whole file is rewritten after
 * every change. Each value is serialized on its own, so Load can read it back as any type; it
 * returns the default when the key is missing or the JSON does not fit. A lock guards the
 * dictionary and the file writes within one instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// Keeps small pieces of state between sessions in an encrypted file of the user's profile
    /// (StatePersister.json in the application data folder). Each value is stored as its own JSON text,
    /// so it comes back with the type it is loaded as.
    /// </summary>
    public class StatePersister : IStatePersister
    {
        private readonly object _sync = new object();
        private readonly string _filePath;
        private readonly EncryptData _encryptData;
        private readonly Dictionary<string, string> _bag;

        public StatePersister()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _filePath = Path.Combine(folder, "StatePersister.json");
            // The key is the SHA-256 hash of a fixed text plus the user name, so the same user
            // gets the same key on every start.
            _encryptData = new EncryptData(CreateKey());
            _bag = ReadBag();
        }

        public void save<T>(T objectTopersist, string key)
        {
            lock (_sync)
            {
                _bag[key] = JsonSerializer.Serialize(objectTopersist);
                WriteBag();
            }
        }

        public T Load<T>(string key)
        {
            string json;
            lock (_sync)
            {
                if (!_bag.TryGetValue(key, out json))
                {
                    return default(T);
                }
            }

            // Deserialization runs outside the lock because later saves do not change the string
            // already taken out. For example, save(42, "count") stores "42"; Load<int> then gives
            // 42, while Load<string> hits a JsonException and gives null.
            try
            {
                return JsonSerializer.Deserialize<T>(json);
            }
            catch (JsonException)
            {
                // The value was saved as another type.
                return default(T);
            }
        }

        public bool ContainKey(string key)
        {
            lock (_sync)
            {
                return _bag.ContainsKey(key);
            }
        }

        public void Delete(string key)
        {
            lock (_sync)
            {
                // The file is rewritten only when the key was present.
                if (_bag.Remove(key))
                {
                    WriteBag();
                }
            }
        }

        public void Delete()
        {
            lock (_sync)
            {
                _bag.Clear();
                if (File.Exists(_filePath))
                {
                    File.Delete(_filePath);
                }
            }
        }

        private static byte[] CreateKey()
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes("TelroVo.Kleos.Outlook.StatePersister/" + Environment.UserName));
            }
        }

        private Dictionary<string, string> ReadBag()
        {
            try
            {
                // A file that is not Base64, is shorter than one IV, fails to decrypt or is not a
                // JSON dictionary ends in one of the caught exceptions, and the state starts
                // empty; a JSON null also gives an empty dictionary.
                if (File.Exists(_filePath))
                {
                    string json = _encryptData.DecryptStringFromBytes(File.ReadAllText(_filePath));
                    return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
                }
            }
            catch (System.Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException
                || ex is ArgumentException || ex is CryptographicException || ex is JsonException)
            {
                // An unreadable or foreign file: start again with an empty state.
            }

            return new Dictionary<string, string>();
        }

        private void WriteBag()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, _encryptData.EncryptStringToBytes(JsonSerializer.Serialize(_bag)));
        }
    }
}
