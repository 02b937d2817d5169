/*
 * Runs UDDISearch.Search end to end over HTTP against Registry instances started inside the test
 * process on loopback ports. One registry, loaded from registry.xml, starts when the static Url
 * field is initialized and serves every test that uses Url, while the binding-template test edits
 * a copy of the file and starts its own registry. Search fills a UDDISearch from plain arguments,
 * and Names flattens the nested result so that one assertion checks the number, order and contents
 * of the lists at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Xunit;

namespace UDDI_Search.Tests
{
    // Each test fills a UDDISearch as a caller would, against the registry stand-in on 127.0.0.1
    public class UDDISearchTests
    {
        private static readonly string Url = Start("registry.xml");
        private const string All = "Hotel,Hotel Rates,hotel search,Parcel Tracking";

        private static string FreePort()
        {
            // Port 0 lets the operating system pick an unused port, and the socket is stopped at
            // once so that the registry's HttpListener can bind to it.
            TcpListener socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        private static string Start(string file)
        {
            string prefix = FreePort();
            new UddiRegistry.Registry(prefix, file);
            return prefix + "inquire";
        }

        private static List<List<SVInfo>> Search(string url, string business, string tmodel, string service, bool exact = false, bool caseSensitive = false)
        {
            UDDISearch search = new UDDISearch();
            search.url = url;
            search.business = business;
            search.tmodel = tmodel;
            search.service = service;
            search.exactMatch = exact;
            search.caseSensitive = caseSensitive;
            return search.Search();
        }

        // The service names of each list, "null" for a null list
        private static string[] Names(List<List<SVInfo>> result)
        {
            // Keeping "null" apart from "" shows whether a list was missing or only empty, which
            // the tModel "Nothing" case below relies on.
            return result.Select(l => l == null ? "null" : string.Join(",", l.Select(s => s.name))).ToArray();
        }

        [Fact]
        public void RegistryWideSearchFillsEachRowFromTheDetails()
        {
            SVInfo row = Search(Url, "", "", "hotel r").Single().Single();
            Assert.Equal("Hotel Rates uuid:svc-rates http://localhost/travel/rates uuid:biz-acme-travel Acme Travel",
                string.Join(" ", row.name, row.key, row.endpoint, row.businesskey, row.businessname));
            Assert.Equal(new[] { All }, Names(Search(Url, "", "", "")));
        }

        [Fact]
        public void BusinessSearchGivesOneListPerBusiness()
        {
            // Lower-case "acme" still matches by case-insensitive prefix and gives two businesses,
            // so two lists; a business name with no match makes the whole result null.
            Assert.Equal(new[] { "Hotel,Hotel Rates", "hotel search" }, Names(Search(Url, "acme", "", "")));
            Assert.Null(Search(Url, "Nobody", "", ""));
        }

        [Fact]
        public void TModelNameFiltersTheServices()
        {
            Assert.Equal(new[] { "Hotel" }, Names(Search(Url, "", "Booking API v1", "")));
            Assert.Equal(new[] { "Hotel,hotel search" }, Names(Search(Url, "", "Booking API", "")));
            // A tModel name with no match still gives one empty list, not null.
            Assert.Equal(new[] { "" }, Names(Search(Url, "", "Nothing", "")));
        }

        [Fact]
        public void QualifiersMakeNamesExactOrCaseSensitive()
        {
            Assert.Equal(new[] { "Hotel" }, Names(Search(Url, "", "", "hotel", exact: true)));
            Assert.Equal(new[] { "Hotel,Hotel Rates" }, Names(Search(Url, "", "", "Hotel", caseSensitive: true)));
        }

        [Fact]
        public void RegistryThatDoesNotAnswerShowsAnError()
        {
            // The error goes to a message box, which throws where there is no display
            Assert.Throws<System.TypeInitializationException>(() => Search(FreePort() + "inquire", "", "", ""));
        }

        [Fact]
        public void ServiceWithoutBindingTemplateKeepsItsBusinessList()
        {
            XElement data = XElement.Load("registry.xml");
            // Only the first bindingTemplates element in document order is removed, so one service
            // loses its endpoints, while the expected lists stay those of the full file.
            data.Descendants().First(e => e.Name.LocalName == "bindingTemplates").Remove();
            data.Save("nobinding.xml");
            Assert.Equal(new[] { "Hotel,Hotel Rates", "hotel search" }, Names(Search(Start("nobinding.xml"), "Acme", "", "")));
        }
    }
}
