// Stand-in for a UDDI v2 registry server, which no package registry serves: answers the inquiries of
// src/UDDISearch.cs from one XML file. Usage: UddiRegistry.exe PREFIX FILE; it serves until killed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace UddiRegistry
{
    public class Registry
    {
        private static readonly XNamespace Uddi = "urn:uddi-org:api_v2";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly XElement data;
        private readonly HttpListener listener = new HttpListener();

        public Registry(string prefix, string file)
        {
            data = XElement.Load(file);
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static void Main(string[] args)
        {
            new Registry(args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement reply;
                try
                {
                    reply = Answer(XElement.Load(context.Request.InputStream).Descendants(Soap + "Body").Elements().First());
                }
                catch (Exception ex)
                {
                    // A key the file does not hold is E_invalidKeyPassed, anything else E_fatalError
                    bool key = ex is KeyNotFoundException;
                    context.Response.StatusCode = 500;
                    // Unlike a SOAP 1.1 fault, this one has no faultcode or faultstring elements,
                    // only the detail holding a dispositionReport.
                    reply = new XElement(Soap + "Fault", new XElement("detail", new XElement(Uddi + "dispositionReport",
                        new XElement(Uddi + "result", new XAttribute("errno", key ? 10210 : 10500),
                            new XElement(Uddi + "errInfo", new XAttribute("errCode", key ? "E_invalidKeyPassed" : "E_fatalError"), ex.Message)))));
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                new XElement(Soap + "Envelope", new XElement(Soap + "Body", reply)).Save(context.Response.OutputStream);
                context.Response.Close();
            }
        }

        private XElement Answer(XElement request)
        {
            List<string> qualifiers = request.Descendants(Uddi + "findQualifier").Select(q => q.Value).ToList();
            List<string> patterns = request.Elements(Uddi + "name").Select(n => n.Value).ToList();
            // No name matches all; several names match when any does
            Func<XElement, bool> named = e => patterns.Count == 0
                || e.Elements(Uddi + "name").Any(n => patterns.Any(p => Matches(n.Value, p, qualifiers)));
            switch (request.Name.LocalName)
            {
                case "find_business":
                    // find_business and find_tModel filter by name alone, and the categoryBag,
                    // identifierBag and maxRows of UDDI v2 inquiries are ignored.
                    return List("business", data.Elements(Uddi + "businessEntity").Where(named));
                case "find_tModel":
                    return List("tModel", data.Elements(Uddi + "tModel").Where(named));
                case "find_service":
                    string business = (string)request.Attribute("businessKey");
                    List<string> bag = request.Descendants(Uddi + "tModelKey").Select(k => k.Value).ToList();
                    Func<XElement, string, bool> bound = (s, key) => s.Descendants(Uddi + "tModelInstanceInfo").Any(i => (string)i.Attribute("tModelKey") == key);
                    return List("service", data.Descendants(Uddi + "businessService")
                        .Where(s => (business == null || (string)s.Attribute("businessKey") == business) && named(s)
                            && (bag.Count == 0 || (qualifiers.Contains("orAllKeys") ? bag.Any(k => bound(s, k)) : bag.All(k => bound(s, k))))));
                case "get_businessDetail":
                    return Detail(request, "businessDetail", "businessEntity", "businessKey");
                case "get_serviceDetail":
                    return Detail(request, "serviceDetail", "businessService", "serviceKey");
            }
            // Only five UDDI v2 inquiry calls are answered; others, such as get_tModelDetail or
            // find_binding, end here and come back as an E_fatalError fault.
            throw new NotSupportedException(request.Name.LocalName);
        }

        // e.g. serviceList/serviceInfos/serviceInfo*, each with the keys and names of an element found
        private static XElement List(string kind, IEnumerable<XElement> found)
        {
            return new XElement(Uddi + (kind + "List"), new XElement(Uddi + (kind + "Infos"),
                found.Select(e => new XElement(Uddi + (kind + "Info"), e.Attributes(), e.Elements(Uddi + "name")))));
        }

        // The elements whose key the request names, as the file holds them
        private XElement Detail(XElement request, string detail, string element, string key)
        {
            return new XElement(Uddi + detail, request.Elements(Uddi + key).Select(k =>
                data.Descendants(Uddi + element).FirstOrDefault(e => (string)e.Attribute(key) == k.Value) ?? throw new KeyNotFoundException(key + " " + k.Value)));
        }

        // % matches any run; the name starts with the pattern, or equals it with exactNameMatch
        private static bool Matches(string name, string pattern, List<string> qualifiers)
        {
            string regex = "^" + string.Join(".*", pattern.Split('%').Select(Regex.Escape)) + (qualifiers.Contains("exactNameMatch") ? "$" : "");
            return Regex.IsMatch(name, regex, qualifiers.Contains("caseSensitiveMatch") ? RegexOptions.None : RegexOptions.IgnoreCase);
        }
    }
}
