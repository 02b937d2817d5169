// The library's example: Example.exe URL BUSINESS TMODEL SERVICE [exact] [case]
using System;
using System.Collections.Generic;
using System.Linq;
using UDDI_Search;

namespace Example
{
    public class Example
    {
        /// <summary>
        /// Arguments 0 to 3 are required, and fewer throws IndexOutOfRangeException before any
        /// search; the flags after them may come in any order, so "Example.exe URL Acme x y case
        /// exact" sets both.
        /// </summary>
        private static void Main(string[] args)
        {
            UDDISearch search = new UDDISearch();
            search.url = args[0];
            search.business = args[1];
            search.tmodel = args[2];
            search.service = args[3];
            search.exactMatch = args.Skip(4).Contains("exact");
            search.caseSensitive = args.Skip(4).Contains("case");

            // A null result prints one line and stops; otherwise each list prints its rows
            // tab-separated, and a null list prints "no services" in its place.
            List<List<SVInfo>> result = search.Search();
            if (result == null)
            {
                Console.WriteLine("no result");
                return;
            }
            foreach (List<SVInfo> services in result)
            {
                if (services == null)
                    Console.WriteLine("no services");
                else
                    foreach (SVInfo s in services)
                        Console.WriteLine(string.Join("\t", s.businessname, s.name, s.endpoint, s.key, s.businesskey));
            }
        }
    }
}
