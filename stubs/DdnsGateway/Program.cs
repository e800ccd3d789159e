// Stand-in for the DDNS update gateway server (ddns.phtml), which can't be had here.
// Usage: mono DdnsGateway.exe http://127.0.0.1:8080/ user:password:domain [user:password:domain ...]
// It keeps the host addresses in memory and prints each change.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace DdnsGateway
{
    public class Gateway
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string[]> _accounts = new Dictionary<string, string[]>();
        private readonly Dictionary<string, string> _hosts = new Dictionary<string, string>();

        // prefix: e.g. http://127.0.0.1:8080/; accounts: user:password:domain
        public Gateway(string prefix, IEnumerable<string> accounts)
        {
            _listener.Prefixes.Add(prefix);
            foreach (string account in accounts)
            {
                string[] parts = account.Split(':');
                _accounts[parts[0]] = parts;
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status = 200;
                string answer;
                if (!context.Request.Url.AbsolutePath.EndsWith("ddns.phtml"))
                {
                    status = 404;
                    answer = "Not found";
                }
                else
                {
                    answer = Update(context.Request);
                }

                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Update(HttpListenerRequest request)
        {
            foreach (string name in new[] { "u", "p", "d", "h" })
            {
                if (string.IsNullOrEmpty(request.QueryString[name]))
                {
                    return "Error: missing value " + name;
                }
            }

            string user = request.QueryString["u"];
            string domain = request.QueryString["d"].ToLowerInvariant();
            string host = request.QueryString["h"].ToLowerInvariant();
            string[] account;
            if (!_accounts.TryGetValue(user, out account) || account[1] != request.QueryString["p"])
            {
                return "Error: wrong username or password";
            }
            if (account[2].ToLowerInvariant() != domain)
            {
                return "Error: domain " + domain + " does not belong to " + user;
            }
            if (host != domain && !host.EndsWith("." + domain))
            {
                return "Error: host " + host + " is not in domain " + domain;
            }

            string address = request.QueryString["i"];
            if (string.IsNullOrEmpty(address))
            {
                address = request.RemoteEndPoint.Address.ToString();
            }

            string previous;
            lock (_hosts)
            {
                if (!_hosts.TryGetValue(host, out previous))
                {
                    previous = "none";
                }
                _hosts[host] = address;
            }
            Console.WriteLine("{0}: {1} -> {2}", host, previous, address);
            return "OK<br>Host: " + host + "<br>Address: " + address + "<br>Previous address: " + previous;
        }

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: DdnsGateway.exe PREFIX [user:password:domain ...]");
                return;
            }
            List<string> accounts = new List<string>(args);
            accounts.RemoveAt(0);
            Gateway gateway = new Gateway(args[0], accounts);
            gateway.Start();
            Console.WriteLine("DDNS gateway stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
