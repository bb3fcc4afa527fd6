// Stand-in for the game's server (the conversational agent and the game's records), written for
// running the game here. Form posts under the base URL; state in memory; each reply is computed
// from what was sent, in the exact form ServerControl's and BDControl's parsers read.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ChatbotServer
{
    public class Server : IDisposable
    {
        private class Agent
        {
            public double motivation = 50, tiredness = 0;
            public bool pending;
            public DateTime created = DateTime.UtcNow;
            public Dictionary<string, DateTime> restarted = new Dictionary<string, DateTime>();
        }

        private class PlayerRow
        {
            public string name = "", score = "0", avatar = "";
        }

        private static readonly HashSet<string> Endpoints = new HashSet<string> {
            "new_ca", "ca_state", "ca_restart", "ca_check", "ca_cancel", "ca_update_e", "ca_update_emax",
            "ca_check_e", "ca_inter", "ca_dev_inter", "ca_points_rec",
            "db_check_mail", "db_add_player", "db_update_player", "db_get_scores", "db_add_member",
            "db_add_mission", "db_update_mission", "db_add_combination", "db_add_action", "db_add_behavior",
            "db_add_appliance", "db_update_appliance", "db_add_answer", "db_add_usage" };

        private readonly object gate = new object();
        private readonly string prefix, basePath;
        private HttpListener listener;
        private Thread loop;
        private readonly ManualResetEvent stopping = new ManualResetEvent(false);
        private readonly List<KeyValuePair<string, Dictionary<string, string>>> received = new List<KeyValuePair<string, Dictionary<string, string>>>();
        private readonly Dictionary<string, Agent> agents = new Dictionary<string, Agent>();
        private readonly Dictionary<string, PlayerRow> players = new Dictionary<string, PlayerRow>();
        private readonly List<string> playerOrder = new List<string>();
        private readonly HashSet<string> mails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TimeSpan> needIntervals = new Dictionary<string, TimeSpan> {
            { "ATTENTION", TimeSpan.FromSeconds(60) }, { "END_GAME", TimeSpan.FromHours(24) } };
        private static readonly TimeSpan OtherNeedInterval = TimeSpan.FromSeconds(60);

        public Server(string baseUrl)
        {
            prefix = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            basePath = new Uri(prefix).AbsolutePath;
        }

        public void Start()
        {
            var l = new HttpListener();
            l.Prefixes.Add(prefix);
            l.Start(); // throws HttpListenerException if the address is taken
            listener = l;
            stopping.Reset();
            loop = new Thread(Serve) { IsBackground = true, Name = "ChatbotServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            // The loop ends first: a request handled while the listener closes, or a wait begun then, breaks the listener.
            stopping.Set();
            loop.Join();
            listener.Close();
            listener = null;
        }

        public void Dispose() { Stop(); }

        /// <summary>A copy of (endpoint, form fields) of every post to a known endpoint, in arrival order.</summary>
        public List<KeyValuePair<string, Dictionary<string, string>>> Received()
        {
            lock (gate)
                return received.Select(r => new KeyValuePair<string, Dictionary<string, string>>(r.Key, new Dictionary<string, string>(r.Value))).ToList();
        }

        /// <summary>Sets how long after its last restart a need ("ATTENTION", "END_GAME") turns true.</summary>
        public void setNeedInterval(string needId, TimeSpan interval)
        {
            lock (gate) needIntervals[needId] = interval;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    IAsyncResult next = listener.BeginGetContext(null, null);
                    if (WaitHandle.WaitAny(new[] { stopping, next.AsyncWaitHandle }) == 0) return;
                    ctx = listener.EndGetContext(next);
                }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception) { try { ctx.Response.Abort(); } catch (Exception) { } }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string name = path.StartsWith(basePath) ? path.Substring(basePath.Length).TrimEnd('/') : "";
            int status = 200;
            string body = "";
            if (!Endpoints.Contains(name))
                status = 404;
            else if (ctx.Request.HttpMethod != "POST")
                status = 405;
            else
            {
                string raw;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    raw = reader.ReadToEnd();
                var form = ParseForm(raw);
                lock (gate)
                {
                    received.Add(new KeyValuePair<string, Dictionary<string, string>>(name, form));
                    body = Reply(name, form);
                }
                if (body == null) { status = 400; body = ""; }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private static Dictionary<string, string> ParseForm(string raw)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in raw.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                form[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return form;
        }

        // The reply body for a post, or null for a post missing what the reply needs (400).
        private string Reply(string name, Dictionary<string, string> f)
        {
            string user = Field(f, "user_id");
            if (name.StartsWith("ca_") && user == null) return null;
            switch (name)
            {
                case "new_ca":
                    agents[user] = new Agent();
                    return "";
                case "ca_state":
                    return "{\"user_id\":\"" + Clean(user).Replace(":", "") + "\",\"mood\":" + Mood(AgentOf(user)) + "}";
                case "ca_restart":
                    if (Field(f, "need_id") == null) return null;
                    AgentOf(user).restarted[f["need_id"]] = DateTime.UtcNow;
                    return "";
                case "ca_check":
                {
                    string need = Field(f, "need_id");
                    if (need == null) return null;
                    Agent a = AgentOf(user);
                    DateTime since = a.restarted.TryGetValue(need, out DateTime t) ? t : a.created;
                    TimeSpan interval = needIntervals.TryGetValue(need, out TimeSpan i) ? i : OtherNeedInterval;
                    return DateTime.UtcNow - since >= interval ? "{\"need\":true}" : "{\"need\":false}";
                }
                case "ca_update_e":
                case "ca_update_emax":
                {
                    if (!double.TryParse(Field(f, "change"), NumberStyles.Float, CultureInfo.InvariantCulture, out double change)) return null;
                    if (name == "ca_update_e") AgentOf(user).motivation += change;
                    else AgentOf(user).tiredness += change;
                    return "";
                }
                case "ca_check_e":
                {
                    Agent a = AgentOf(user);
                    string key = Field(f, "empathyC") == "USER_TIREDNESS" ? "USER_TIREDNESS" : "USER_MOTIVATION";
                    double value = key == "USER_TIREDNESS" ? a.tiredness : a.motivation;
                    return "{\"" + key + "\":" + value.ToString(CultureInfo.InvariantCulture) + "}";
                }
                case "ca_cancel":
                    AgentOf(user).pending = false;
                    return "";
                case "ca_inter":
                    return Inter(AgentOf(user), f);
                case "db_check_mail":
                {
                    string mail = Field(f, "user_mail");
                    if (mail == null) return null;
                    return !mail.Contains('@') || mails.Contains(mail.Trim()) ? "\"FALSE\"" : "\"TRUE\"";
                }
                case "db_add_player":
                    if (user == null) return null;
                    if (Field(f, "user_mail") != null) mails.Add(f["user_mail"].Trim());
                    SetPlayer(user, Field(f, "user_name"), Field(f, "user_score"), Field(f, "user_avatar"));
                    return "";
                case "db_update_player":
                    if (Field(f, "id_player") == null) return null;
                    SetPlayer(f["id_player"], Field(f, "player_name"), Field(f, "player_score"), Field(f, "player_avatar"));
                    return "";
                case "db_get_scores":
                {
                    var rows = playerOrder.Select(id => (id, p: players[id]))
                        .OrderByDescending(r => double.TryParse(r.p.score, NumberStyles.Float, CultureInfo.InvariantCulture, out double s) ? s : 0);
                    var sb = new StringBuilder("\"");
                    foreach (var (id, p) in rows)
                        sb.Append(Row(p.name)).Append(',').Append(Row(p.score)).Append(',').Append(Row(p.avatar)).Append(',').Append(Row(id)).Append(';');
                    return sb.Append('"').ToString();
                }
                default: // the other ca_ and db_ posts are only stored (received)
                    return "";
            }
        }

        private Agent AgentOf(string user)
        {
            if (!agents.TryGetValue(user, out Agent a)) agents[user] = a = new Agent();
            return a;
        }

        // 0 happy, 1 neutral, 2 sad, following the user's motivation.
        private static int Mood(Agent a) { return a.motivation >= 66 ? 0 : a.motivation < 33 ? 2 : 1; }

        private void SetPlayer(string id, string name, string score, string avatar)
        {
            if (!players.TryGetValue(id, out PlayerRow p)) { players[id] = p = new PlayerRow(); playerOrder.Add(id); }
            if (name != null) p.name = name;
            if (score != null) p.score = score;
            if (avatar != null) p.avatar = avatar;
        }

        private static string Field(Dictionary<string, string> f, string key) { return f.TryGetValue(key, out string v) ? v : null; }

        // Text echoed into a JSON-looking reply: the client does not unescape, so no quotes or backslashes.
        private static string Clean(string s) { return Regex.Replace(s ?? "", "[\"\\\\\\r\\n]", ""); }

        private static string Row(string s) { return Regex.Replace(Clean(s), "[,;]", " "); }

        private static readonly string[] Positive = { "sí", "si", "bé", "be", "genial", "content", "contenta", "feliç" };
        private static readonly string[] Negative = { "no", "malament", "trist", "trista" };
        private static readonly string[] Goodbye = { "adéu", "adeu", "bye", "fins" };

        private static string Inter(Agent a, Dictionary<string, string> f)
        {
            string sentence = Field(f, "user_sentence");
            if (sentence == null || !int.TryParse(Field(f, "access_point"), out int ap)) return null;
            string name = Clean(Field(f, "person_name")), relation = Clean(Field(f, "person_relation"));
            string room = Clean(Field(f, "room")), device = Clean(Field(f, "device")).ToLowerInvariant();

            var words = Regex.Split(sentence.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w != "").ToList();
            string spaced = " " + string.Join(" ", words) + " ";
            int pos = words.Count(w => Positive.Contains(w)), neg = words.Count(w => Negative.Contains(w));
            int emotion = pos > neg ? 0 : neg > pos ? 2 : 1;
            bool yes = words.Contains("sí") || words.Contains("si"), no = words.Contains("no");
            bool reason = spaced.Contains(" perquè ") || spaced.Contains(" perque ") || spaced.Contains(" ja que ");
            string tag = yes && !no ? (reason ? "010" : "001") : no && !yes ? (reason ? "020" : "002") : reason ? "000" : "100";
            int end = 0;
            string text;

            if (sentence == "NULL")
            {
                a.pending = true;
                switch (ap)
                {
                    case 1:
                        text = "Parlem de " + name + " (" + relation + ").;" + Clean(Field(f, "end_sentence")) + ".;Creus que " + name + " fa un bon ús de l'energia? Per què?";
                        break;
                    case 2:
                        text = name + " (" + relation + ") se sent " + Clean(Field(f, "emotion")).ToLowerInvariant() + " amb " + Clean(Field(f, "object")).ToLowerInvariant() + ".;Per què creus que és així?";
                        break;
                    case 3:
                        text = Field(f, "quantity_tag") == "0" ? "A " + room + " hi ha pocs aparells.;No en falta cap?"
                             : Field(f, "quantity_tag") == "1" ? "A " + room + " hi ha molts aparells!;Tots són necessaris?"
                             : "A " + room + " hi ha força aparells.;Què en penses?";
                        break;
                    case 4:
                        text = Field(f, "time_tag") == "0" ? "Fas servir poc " + device + " a " + room + ".;Per què?"
                             : Field(f, "time_tag") == "1" ? "Fas servir molt " + device + " a " + room + "!;Es podria fer servir menys?"
                             : "Fas servir " + device + " a " + room + " una estona.;Què en penses?";
                        break;
                    case 5:
                        text = "Feu servir els aparells igual els dies feiners que els festius?;Per què?";
                        break;
                    default:
                        text = "Hola! Sóc la Terra.;Com estàs avui?";
                        break;
                }
            }
            else if (Goodbye.Any(w => words.Contains(w)))
            {
                end = 1;
                a.pending = false;
                text = "Adéu!;Fins aviat!";
            }
            else
            {
                text = a.pending ? "" : "Hola! ";
                a.pending = true;
                string feeling = emotion == 0 ? "Que bé!" : emotion == 2 ? "Vaja, em sap greu." : "D'acord.";
                switch (ap)
                {
                    case 1:
                    case 5:
                        string yesText = ap == 1 ? "Creus que " + name + " sí que fa un bon ús de l'energia." : "Creus que els dies festius feu servir els aparells diferent.";
                        string noText = ap == 1 ? "Creus que " + name + " no fa un bon ús de l'energia." : "Creus que feu servir els aparells igual cada dia.";
                        text += tag == "001" ? "Entesos.;" + yesText : tag == "002" ? "Entesos.;" + noText
                             : tag == "010" ? "Gràcies per dir-me per què.;" + yesText : tag == "020" ? "Gràcies per dir-me per què.;" + noText
                             : tag == "000" ? "Gràcies per explicar-m'ho." : "Em dius si sí o si no, i per què?";
                        break;
                    case 2:
                        text += feeling + ";Ara entenc millor com se sent " + name + ".";
                        break;
                    case 3:
                        text += feeling + ";Continua posant els aparells de " + room + ".";
                        break;
                    case 4:
                        text += feeling + ";Pensa quant temps fas servir " + device + ".";
                        break;
                    default:
                        text += feeling + ";Explica'm més coses!";
                        break;
                }
            }
            return "{\"response\":\"" + text + "\",\"mood\":" + Mood(a) + ",\"emotion\":" + emotion + ",\"end\":" + end + ",\"tag\":\"" + tag + "\"}";
        }
    }
}
