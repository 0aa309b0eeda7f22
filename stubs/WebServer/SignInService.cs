// Stand-in web server for this machine only (the sign-in service, the retailer listing and a file host).
// This part stands for the sign-in service's XML-RPC methods over a small user store; no mail, no tokens.
//   add_user(struct{member_name, email_address, password[, reg_source, yes_to_lists]})
//   fetch_user(string userNameOrEmail, string md5hex(password + userNameOrEmail))
// Faults are <fault><value><struct> with faultCode as <int> (the client reads .../member/value/int) and
// faultString as <string>. Success is a params response; the client takes a reply that holds a <fault>
// element for a fault. No user-given text is echoed back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml;

namespace WebServer
{
    public sealed class SignInService
    {
        public sealed class User
        {
            public string Name { get; set; }
            public string Email { get; set; }
            public string Password { get; set; }
        }

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true };

        readonly List<User> users = new List<User>();
        readonly string file;
        readonly bool persist;

        /// <summary>Reads usersFile (a JSON array of {name, email, password}) if it exists; writes it back on
        /// each new user only when persist is true.</summary>
        public SignInService(string usersFile, bool persist)
        {
            file = usersFile;
            this.persist = persist;
            if (File.Exists(file))
                users.AddRange(JsonSerializer.Deserialize<List<User>>(File.ReadAllText(file), Json) ?? new List<User>());
        }

        public User[] Users { get { lock (users) return users.ToArray(); } }

        /// <summary>Adds a user with add_user's checks; returns 0 or the fault code.</summary>
        public int AddUser(string name, string email, string password)
        {
            lock (users)
            {
                if (string.IsNullOrWhiteSpace(name)) return 1;
                if (Find(name, false) != null) return 2;
                if (string.IsNullOrWhiteSpace(email)) return 3;
                if (Find(email, true) != null) return 4;
                if (string.IsNullOrEmpty(password)) return 5;
                users.Add(new User { Name = name, Email = email, Password = password });
                if (persist) File.WriteAllText(file, JsonSerializer.Serialize(users, Json));
                return 0;
            }
        }

        User Find(string key, bool byEmail)
        {
            return users.Find(u => string.Equals(byEmail ? u.Email : u.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The client's hash: lower-case hex MD5 of the UTF-8 bytes of password + user name.</summary>
        public static string Md5Hex(string s)
        {
            byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(s));
            return Convert.ToHexString(h).ToLowerInvariant();
        }

        /// <summary>Answers one XML-RPC methodCall with a methodResponse.</summary>
        public string Answer(string requestXml)
        {
            string method;
            List<object> args = new List<object>();
            try
            {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                using (XmlReader r = XmlReader.Create(new StringReader(requestXml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    doc.Load(r);
                method = (doc.SelectSingleNode("/methodCall/methodName")?.InnerText ?? "").Trim();
                foreach (XmlElement v in doc.SelectNodes("/methodCall/params/param/value"))
                    args.Add(Value(v));
            }
            catch (XmlException)
            {
                return Fault(106, "requestNameNotDefined");
            }

            switch (method)
            {
                case "add_user":
                {
                    Dictionary<string, object> s = args.Count > 0 ? args[0] as Dictionary<string, object> : null;
                    if (s == null) return Fault(102, "xmlResFetchUserParamIssue");
                    int code = AddUser(Str(s, "member_name"), Str(s, "email_address"), Str(s, "password"));
                    switch (code)
                    {
                        case 1: return Fault(1, "userMemberNameCantBeBlank");
                        case 2: return Fault(2, "userMemberNameExists");
                        case 3: return Fault(3, "userEmailBlank");
                        case 4: return Fault(4, "userEmailExists");
                        case 5: return Fault(5, "userPasswordBlank");
                        default: lock (users) return Success(users.IndexOf(Find(Str(s, "member_name"), false)) + 1);
                    }
                }
                case "fetch_user":
                {
                    if (args.Count < 2 || !(args[0] is string) || !(args[1] is string)) return Fault(102, "xmlResFetchUserParamIssue");
                    string name = (string)args[0], hash = ((string)args[1]).Trim();
                    if (string.IsNullOrWhiteSpace(name)) return Fault(1, "userMemberNameCantBeBlank");
                    lock (users)
                    {
                        User u = Find(name, false) ?? Find(name, true);
                        if (u == null) return Fault(673, "userNotFound");
                        if (!string.Equals(Md5Hex(u.Password + name), hash, StringComparison.OrdinalIgnoreCase))
                            return Fault(6, "userAuthFail");
                        return Success(users.IndexOf(u) + 1);
                    }
                }
                default:
                    return Fault(99, "xmlResFetchUserMethodNotFound");
            }
        }

        static string Str(Dictionary<string, object> s, string key)
        {
            return s.TryGetValue(key, out object v) ? v as string : null;
        }

        /// <summary>An XML-RPC value: a struct becomes a dictionary, an array a list, any scalar its text
        /// (a value with no type element is a string, as XML-RPC says).</summary>
        static object Value(XmlElement value)
        {
            XmlElement typed = null;
            foreach (XmlNode n in value.ChildNodes)
                if (n is XmlElement e) { typed = e; break; }
            if (typed == null) return value.InnerText;
            switch (typed.Name)
            {
                case "struct":
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    foreach (XmlElement m in typed.SelectNodes("member"))
                    {
                        XmlElement v = m["value"];
                        d[(m["name"]?.InnerText ?? "").Trim()] = v == null ? null : Value(v);
                    }
                    return d;
                case "array":
                    List<object> list = new List<object>();
                    foreach (XmlElement v in typed.SelectNodes("data/value")) list.Add(Value(v));
                    return list;
                case "string":
                    return typed.InnerText;
                default:
                    return typed.InnerText.Trim();
            }
        }

        public static string Fault(int code, string message)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<methodResponse><fault><value><struct>" +
                   "<member><name>faultCode</name><value><int>" + code + "</int></value></member>" +
                   "<member><name>faultString</name><value><string>" + SecurityElement.Escape(message) + "</string></value></member>" +
                   "</struct></value></fault></methodResponse>\n";
        }

        public static string Success(int memberId)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<methodResponse><params><param><value><struct>" +
                   "<member><name>member_id</name><value><int>" + memberId + "</int></value></member>" +
                   "</struct></value></param></params></methodResponse>\n";
        }
    }
}
