/*
 * Wraps one conversation row, built either from a Firebase DataSnapshot or on the client from a
 * type and contents, and exposes its fields along with encryption helpers. Server rows carry key,
 * type, contents and timestamp as strings. IsValid requires all four and a type that names either
 * an action or a content format. Decrypt recovers the contents with a private key and the stored
 * key, while Encrypt returns a key and ciphertext pair ready to send.
 */
using System;
using Firebase.Database;
using Ghost.Shared.Util;

namespace Ghost.Shared.Core
{
    public class RowWrapper
    {
        private readonly string type;
        private readonly string contents;
        private readonly string timestamp;
        private readonly string key;
        private readonly string rowKey;
        private readonly string title = "RowWrapper";

        /**
        * Construct From Server(json)
        */
        public RowWrapper(DataSnapshot snapshot)
        {
            this.rowKey = snapshot.Key;
            // Each child value is turned into a string, and a null value leaves the field null,
            // which IsValid later reports.
            this.key = snapshot.Child("key")?.GetValue(true)?.ToString();
            this.type = snapshot.Child("type")?.GetValue(true)?.ToString();
            this.contents = snapshot.Child("contents")?.GetValue(true)?.ToString();
            this.timestamp = snapshot.Child("timestamp")?.GetValue(true)?.ToString();
        }

        /**
        * Construct Client : Rows in conversation
        */
        public RowWrapper(string type, string contents)
        {
            // Client rows get no key or timestamp, so both stay null and IsValid returns false for
            // them; the "Null" row key appears in log messages in place of a server key.
            this.rowKey = "Null";
            this.type = type;
            this.contents = contents;
        }

        /// <summary>
        /// Returns the stored key decrypted with the private key, or null when the row has no key.
        /// </summary>
        public byte[] AESKey(string privateKey)
        {
            var base64Key = GetKey();
            if (base64Key == null) return null;
            var decryptContents = new DecryptContents(privateKey);
            return decryptContents.Decrypt(base64Key);
        }

        public string Decrypt(string privateKey)
        {
            string contents = GetContents();
            string key = GetKey();
            // Both the stored key and the contents are required, and this early return writes no
            // log entry, unlike the success and failure paths below.
            if (contents == null || key == null) return null;
            var decryptContents = new DecryptContents(privateKey);
            var decrypted = decryptContents.Decrypt(key, contents);
            if (decrypted == null)
                Logger.Error(title, "Decrypt Contents failed", rowKey);
            else
                Logger.Info(title, "Decrypt Contents succeeded", rowKey);

            return decrypted;
        }

        public Tuple<string, string> Encrypt(string publicKey)
        {
            if (contents == null) return null;
            var encryptContents = new EncryptContents(publicKey);
            // The tuple holds the base64 AES key first and the ciphertext second, and the method
            // returns null if either is missing.
            string base64Key = encryptContents.Base64AESKey();
            string encrypted = encryptContents.Encrypt(this.contents);
            if (base64Key == null || encrypted == null) return null;
            return new Tuple<string, string>(base64Key, encrypted);
        }
        /// <summary>
        /// Works like the overload above, but uses a caller-supplied EncryptContents instead of
        /// building one from a public key.
        /// </summary>
        public Tuple<string, string> Encrypt(EncryptContents encryptContents)
        {
            if (this.contents == null) return null;
            string base64Key = encryptContents.Base64AESKey();
            string encrypted = encryptContents.Encrypt(this.contents);
            if (base64Key == null || encrypted == null) return null;
            return new Tuple<string, string>(base64Key, encrypted);
        }
        public bool IsValid()
        {
            if (type != null && contents != null && timestamp != null && key != null)
            {
                if (!IsAction() && !IsContents())
                {
                    Logger.Error(title, "Invalid type : " + GetTypeString(), rowKey);
                    return false;
                }
                return true;
            }

            // Joins each field's value, or a "name(null)" marker, with no separators; for example,
            // type "Text" with only the key missing gives "Text" followed by the contents, the
            // timestamp and then "key(null)".
            var invalidKeys = string.Empty;
            invalidKeys += type != null ? type : "type(null)";
            invalidKeys += contents != null ? contents : "contents(null)";
            invalidKeys += timestamp != null ? timestamp : "timestamp(null)";
            invalidKeys += key != null ? key : "key(null)";
            Logger.Error(title, "Invalid Keys : " + rowKey, invalidKeys);
            return false;
        }

        public bool IsAction()
        {
            // Compares the type against enum names through ToString, so the stored type must match
            // a name exactly, including case.
            if (type == RowActionType.ActionEnum.AloneSyn.ToString() || 
                type == RowActionType.ActionEnum.AloneAck.ToString() ||
                type == RowActionType.ActionEnum.Seen.ToString()) return true;
            return false;
        }

        public bool IsContents()
        {
            if (type == Row.FormatEnum.Text.ToString() ||
                type == Row.FormatEnum.File.ToString() ||
                type == Row.FormatEnum.Audio.ToString() ||
                type == Row.FormatEnum.Video.ToString() ||
                type == Row.FormatEnum.Image.ToString()) return true;
            return false;
        }

        public string GetTypeString()
        {
            return this.type;
        }
        public string GetContents()
        {
            return this.contents;
        }
        public string GetKey()
        {
            return this.key;
        }
        public long GetTimestamp()
        {
            // Int64.Parse throws on a null or non-numeric timestamp, so call this only on rows
            // that passed IsValid.
            return Int64.Parse(this.timestamp);
        }
        public string GetRowKey()
        {
            return this.rowKey;
        }
    }
}
