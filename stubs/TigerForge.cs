// Stand-in for the TigerForge EventManager and EasyFileSave assets: a small replacement written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace TigerForge
{
    /// <summary>Named events with listeners; each event keeps the data it was last emitted with.</summary>
    public static class EventManager
    {
        public const string UPDATE_UI = "UPDATE_UI";
        public const string HIDE_TUTOR = "HIDE_TUTOR";
        public const string UPDATE_TUTOR = "UPDATE_TUTOR";
        public const string LEVEL_COMPLETED = "LEVEL_COMPLETED";
        public const string HIDE_LOSE_WINDOW = "HIDE_LOSE_WINDOW";
        public const string UPDATE_HIGHSCORE_TEXT_UI = "UPDATE_HIGHSCORE_TEXT_UI";
        public const string SHOW_TOAST = "SHOW_TOAST";

        static readonly Dictionary<string, List<Action>> listeners = new Dictionary<string, List<Action>>();
        static readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public static void StartListening(string name, Action listener)
        {
            if (!listeners.TryGetValue(name, out List<Action> list))
            {
                list = new List<Action>();
                listeners[name] = list;
            }
            list.Add(listener);
        }

        /// <summary>The id names the listener; nothing looks listeners up by id, so it is not kept.</summary>
        public static void StartListening(string name, Action listener, string id) => StartListening(name, listener);

        /// <summary>Removes every registration of this listener for the event.</summary>
        public static void StopListening(string name, Action listener)
        {
            if (listeners.TryGetValue(name, out List<Action> list)) list.RemoveAll(a => a == listener);
        }

        /// <summary>Calls the listeners; the event's stored data is left as it was.</summary>
        public static void EmitEvent(string name)
        {
            if (!listeners.TryGetValue(name, out List<Action> list)) return;
            foreach (Action a in list.ToArray()) a();
        }

        /// <summary>Stores data for GetString, then calls the listeners.</summary>
        public static void EmitEvent(string name, object data)
        {
            EventManager.data[name] = data;
            EmitEvent(name);
        }

        /// <summary>The data last emitted with the event, as a string; "" when none.</summary>
        public static string GetString(string name)
        {
            return data.TryGetValue(name, out object d) && d != null ? Convert.ToString(d, CultureInfo.InvariantCulture) : "";
        }

        /// <summary>Drops all listeners and data (the engine's reset).</summary>
        internal static void Clear()
        {
            listeners.Clear();
            data.Clear();
        }
    }

    /// <summary>
    /// String pairs saved in one file per name under Application.persistentDataPath, as JSON
    /// encrypted with AES-GCM (key = SHA-256 of the password, random nonce stored in the file).
    /// </summary>
    public class EasyFileSave
    {
        const int NonceSize = 12;
        const int TagSize = 16;

        readonly string path;
        Dictionary<string, string> pairs = new Dictionary<string, string>();

        public EasyFileSave(string name)
        {
            path = Path.Combine(Application.persistentDataPath, name + ".dat");
        }

        public void Add(string key, object value)
        {
            pairs[key] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        public string GetString(string key, string defaultValue)
        {
            return pairs.TryGetValue(key, out string v) ? v : defaultValue;
        }

        /// <summary>Writes the pairs added so far, replacing the file.</summary>
        public void Save(string password)
        {
            byte[] plain = JsonSerializer.SerializeToUtf8Bytes(pairs);
            byte[] file = new byte[NonceSize + TagSize + plain.Length];
            Span<byte> nonce = file.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using (AesGcm aes = new AesGcm(Key(password), TagSize))
            {
                aes.Encrypt(nonce, plain, file.AsSpan(NonceSize + TagSize), file.AsSpan(NonceSize, TagSize));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, file);
        }

        /// <summary>False for a missing or unreadable file or a wrong password; true with the pairs otherwise.</summary>
        public bool Load(string password)
        {
            if (!File.Exists(path)) return false;
            byte[] file = File.ReadAllBytes(path);
            if (file.Length < NonceSize + TagSize) return false;
            byte[] plain = new byte[file.Length - NonceSize - TagSize];
            try
            {
                using (AesGcm aes = new AesGcm(Key(password), TagSize))
                {
                    aes.Decrypt(file.AsSpan(0, NonceSize), file.AsSpan(NonceSize + TagSize), file.AsSpan(NonceSize, TagSize), plain);
                }
                pairs = JsonSerializer.Deserialize<Dictionary<string, string>>(plain) ?? new Dictionary<string, string>();
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>Forgets the pairs held in memory.</summary>
        public void Dispose() => pairs.Clear();

        static byte[] Key(string password) => SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""));
    }
}
