/*
 * Exposes HTTP GET and POST calls and Rijndael encryption helpers to Lua scripts through XLua.
 * Each request method builds an HttpWebRequest with the same protocol, keep-alive and timeout
 * settings and applies Lua-table headers through addHeaders. It then awaits the response and
 * reports back through a Lua callback instead of a return value. The Crypt variants pass the
 * request body through Encrypt and the response bytes through Decrypt, and both turn hex key and
 * iv strings into bytes with FromHex.
 */
using System;
using System.Net;
using XLua;

namespace Blocks.Net
{
    [LuaCallCSharp]
    public class LuaHttp
    {
        /// <summary>
        /// Indexed by a nibble value from 0 to 15, so entry i is the hex digit for i; ToHex picks
        /// this table or DIGITS_UPPERCASE by its upperCase flag.
        /// </summary>
        static readonly char[] DIGITS_LOWERCASE = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};

        static readonly char[] DIGITS_UPPERCASE = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

        private const int REQUEST_TIME_OUT = 3000;

        private const string REQUEST_METHOD_GET = "GET";

        private const string REQUEST_METHOD_POST = "POST";

        /// <summary>
        /// Runs as async void, so the Lua caller cannot await it: the callback gets the UTF-8
        /// response text on success or the caught exception object on failure, and Lua must check
        /// the argument type to tell them apart.
        /// </summary>
        public static async void Get(string url, LuaTable headers, LuaFunction callback)
        {
            string resText = null;
            try
            {
                // WebRequest.Create throws for an unknown scheme, and a scheme served by another
                // request type makes the as-cast yield null so the next line throws; both end in
                // the catch below.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = true;
                request.Timeout = REQUEST_TIME_OUT;
                request.Method = REQUEST_METHOD_GET;
                // Headers go on before the request stream or response is requested, because
                // HttpWebRequest refuses header changes once the request has started.
                addHeaders(request, headers);
                // A non-success HTTP status makes GetResponseAsync throw WebException, so error
                // responses reach the callback as an exception rather than as text.
                using(var response = await request.GetResponseAsync())
                using(var resStream = response.GetResponseStream())
                using(var reader = new System.IO.StreamReader(resStream, System.Text.Encoding.UTF8))
                {
                    resText = await reader.ReadToEndAsync();
                }
            }
            catch (Exception e)
            {
                callback.Call(e);
                return;
            }
            callback.Call(resText);
        }

        public static async void Post(string url, LuaTable headers, string body, LuaFunction callback)
        {
            string resText = null;
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = true;
                request.Timeout = REQUEST_TIME_OUT;
                request.Method = REQUEST_METHOD_POST;
                addHeaders(request, headers);
                // The body must be fully written and the stream closed before GetResponseAsync,
                // which completes the request; a null body throws in GetBytes and reaches the
                // callback.
                using(var reqStream = await request.GetRequestStreamAsync())
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                    await reqStream.WriteAsync(bytes, 0, bytes.Length);
                    reqStream.Close();
                }
                using (var response = await request.GetResponseAsync())
                using (var resStream = response.GetResponseStream())
                using (var reader = new System.IO.StreamReader(resStream, System.Text.Encoding.UTF8))
                {
                    resText = await reader.ReadToEndAsync();
                }
            }
            catch (Exception e)
            {
                callback.Call(e);
                return;
            }
            callback.Call(resText);
        }

        /// <summary>
        /// Same flow as Get, except the raw response bytes are decrypted with key and iv before
        /// being read as UTF-8; CryptPost uses the same pair in both directions.
        /// </summary>
        public static async void CryptGet(string url, string key, string iv ,LuaTable headers, LuaFunction callback)
        {
            string resText = null;
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = true;
                request.Timeout = REQUEST_TIME_OUT;
                request.Method = REQUEST_METHOD_GET;
                addHeaders(request, headers);
                using(var response = await request.GetResponseAsync())
                using(var resStream = response.GetResponseStream())
                using(var resMemory = new System.IO.MemoryStream())
                {
                    // The whole body is buffered because Decrypt uses TransformFinalBlock and
                    // needs the complete ciphertext at once.
                    await resStream.CopyToAsync(resMemory);
                    await resMemory.FlushAsync();
                    // A truncated body or a wrong key or iv typically fails the padding check and
                    // throws CryptographicException, which reaches the callback.
                    resText = System.Text.Encoding.UTF8.GetString(Decrypt(resMemory.ToArray(), key, iv));
                }
            }
            catch (Exception e)
            {
                callback.Call(e);
                return;
            }
            callback.Call(resText);
        }

        public static async void CryptPost(string url, string key, string iv, LuaTable headers, string body, LuaFunction callback)
        {
            string resText = null;
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = true;
                request.Timeout = REQUEST_TIME_OUT;
                request.Method = REQUEST_METHOD_POST;
                addHeaders(request, headers);
                using(var reqStream = await request.GetRequestStreamAsync())
                {
                    // With the default PKCS7 padding the ciphertext grows to the next multiple of
                    // 16 bytes: a 20-byte body becomes 32 bytes, and a 16-byte body also becomes
                    // 32 because a full padding block is added.
                    var bytes = Encrypt(System.Text.Encoding.UTF8.GetBytes(body), key, iv);
                    await reqStream.WriteAsync(bytes, 0, bytes.Length);
                    reqStream.Close();
                }
                using (var response = await request.GetResponseAsync())
                using (var resStream = response.GetResponseStream())
                using(var resMemory = new System.IO.MemoryStream())
                {
                    await resStream.CopyToAsync(resMemory);
                    await resMemory.FlushAsync();
                    resText = System.Text.Encoding.UTF8.GetString(Decrypt(resMemory.ToArray(), key, iv));
                }
            }
            catch (Exception e)
            {
                callback.Call(e);
                return;
            }
            callback.Call(resText);
        }

        /// <summary>
        /// Copies each pair of the Lua table onto the request, converting key and value with
        /// ToString so Lua numbers become text; null keys or values are skipped and a null table
        /// adds nothing.
        /// </summary>
        private static void addHeaders(HttpWebRequest request, LuaTable headers)
        {
            if (headers != null)
            {
                foreach (var key in headers.GetKeys())
                {
                    if (key == null)
                        continue;
                    var value = headers.Get<object, object>(key);
                    if (value == null)
                        continue;
                    var name = key.ToString();
                    var valueStr = value.ToString();
                    // Accept, Content-Type, Content-Length and User-Agent are restricted headers
                    // that HttpWebRequest accepts only through its properties; putting them in
                    // Headers throws ArgumentException.
                    if (name == "Accept")
                    {
                        request.Accept = valueStr;
                    }
                    else if (name == "Content-Type")
                    {
                        request.ContentType = valueStr;
                    }
                    else if (name == "Content-Length")
                    {
                        // A non-numeric value throws here and reaches the callback.
                        request.ContentLength = long.Parse(valueStr);
                    }
                    else if (name == "User-Agent")
                    {
                        request.UserAgent = valueStr;
                    }
                    else
                    {
                        request.Headers[name] = valueStr;
                    }                    
                }
            }
        }

        /// <summary>
        /// Writes two digits per byte, high nibble first: 0xAB gives 10 then 11, so "ab" or "AB";
        /// null gives null and an empty array gives an empty string.
        /// </summary>
        public static string ToHex(byte[] bytes, bool upperCase)
        {
            if (bytes == null)
            {
                return null;
            }

            char[] digits = upperCase ? DIGITS_UPPERCASE : DIGITS_LOWERCASE;

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(bytes.Length * 2);

            foreach (var b in bytes)
            {
                stringBuilder.Append(digits[(b >> 4) & 0xf]);
                stringBuilder.Append(digits[b & 0xf]);
            }

            return stringBuilder.ToString();
        }

        public static int FromHex(char c)
        {
            if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;
            if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            if (c >= '0' && c <= '9')
                return c - '0';
            throw new ArgumentException("hex");
        }

        /// <summary>
        /// Inverse of ToHex: each pair of characters becomes one byte, so an odd length is rejected
        /// and an empty string gives an empty array.
        /// </summary>
        public static byte[] FromHex(string hex)
        {
            if (hex == null) return null;
            if ((hex.Length % 2) != 0) throw new ArgumentException("length even");

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // High digit shifted left four bits, OR the low digit: "1F" gives (1 << 4) | 15 =
                // 31.
                bytes[i] = (byte)((FromHex(hex[i * 2]) << 4) | FromHex(hex[i * 2 + 1]));
            }
            return bytes;
        }

        public static byte[] Encrypt(byte[] data, string key, string iv)
        {
            if (data == null)
            {
                return null;
            }

            byte[] keyData = FromHex(key);
            byte[] ivData = FromHex(iv);
            // Rijndael.Create defaults to a 128-bit block, CBC mode and PKCS7 padding, so the key
            // hex must decode to 16, 24 or 32 bytes and the iv to 16 bytes; other sizes throw.
            System.Security.Cryptography.ICryptoTransform encrypt = System.Security.Cryptography.Rijndael.Create().CreateEncryptor(keyData, ivData);

            return encrypt.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Reverses Encrypt with the same key and iv; the input length must be a multiple of the
        /// 16-byte block, and the padding is stripped from the result.
        /// </summary>
        public static byte[] Decrypt(byte[] data, string key, string iv)
        {
            if (data == null)
            {
                return null;
            }

            byte[] keyData = FromHex(key);
            byte[] ivData = FromHex(iv);
            System.Security.Cryptography.ICryptoTransform decrypt = System.Security.Cryptography.Rijndael.Create().CreateDecryptor(keyData, ivData);
            
            return decrypt.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of text and returns the ciphertext as Base64, so a 16-byte
        /// ciphertext becomes 24 characters; Base64Decrypt reverses each step.
        /// </summary>
        public static string EncryptBase64(string text, string key, string iv)
        {
            if (text == null)
            {
                return null;
            }

            byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
            byte[] keyData = FromHex(key);
            byte[] ivData = FromHex(iv);
            System.Security.Cryptography.ICryptoTransform encrypt = System.Security.Cryptography.Rijndael.Create().CreateEncryptor(keyData, ivData);
            byte[] model = encrypt.TransformFinalBlock(data, 0, data.Length);

            return Convert.ToBase64String(model);
        }

        public static string Base64Decrypt(string text, string key, string iv)
        {
            if (text == null)
            {
                return null;
            }
            byte[] data = Convert.FromBase64String(text);

            byte[] keyData = FromHex(key);
            byte[] ivData = FromHex(iv);
            System.Security.Cryptography.ICryptoTransform decrypt = System.Security.Cryptography.Rijndael.Create().CreateDecryptor(keyData, ivData);
            byte[] model = decrypt.TransformFinalBlock(data, 0, data.Length);
            
            return System.Text.Encoding.UTF8.GetString(model);
        }
    }
}
