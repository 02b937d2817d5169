// Stand-in for the Microsoft UDDI SDK, which no package registry serves: the members that src/UDDISearch.cs
// calls. Each Send() posts a UDDI v2 inquiry (SOAP 1.1) to Inquire.Url and builds its result from the reply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Microsoft.Uddi.Business;
using Microsoft.Uddi.Service;
using Microsoft.Uddi.ServiceType;

namespace Microsoft.Uddi
{
    public enum AuthenticationMode
    {
        UddiAuthentication
    }

    public static class Inquire
    {
        public static string Url;
        public static AuthenticationMode AuthenticationMode;

        internal static readonly XNamespace Uddi = "urn:uddi-org:api_v2";

        // Posts the inquiry op and returns the reply's elements named item; a fault becomes a UddiException
        internal static IEnumerable<XElement> Send(string op, string item, params object[] content)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            WebClient client = new WebClient();
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            client.Headers["SOAPAction"] = "\"\"";
            client.Encoding = Encoding.UTF8;
            try
            {
                return XElement.Parse(client.UploadString(Url, new XElement(soap + "Envelope", new XElement(soap + "Body",
                    new XElement(Uddi + op, new XAttribute("generic", "2.0"), content))).ToString())).Descendants(Uddi + item);
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                XElement result = XElement.Load(ex.Response.GetResponseStream()).Descendants(Uddi + "result").First();
                throw new UddiException((UddiException.ErrorType)(int)result.Attribute("errno"), result.Value);
            }
        }

        // findQualifiers (ExactNameMatch goes as exactNameMatch), then one element a value
        internal static object[] Content(FindQualifierCollection qualifiers, string element, IEnumerable<string> values)
        {
            return new object[] { qualifiers == null ? null : new XElement(Uddi + "findQualifiers", qualifiers.Select(q =>
                new XElement(Uddi + "findQualifier", char.ToLower(q.ToString()[0]) + q.ToString().Substring(1)))),
                values.Select(v => new XElement(Uddi + element, v)) };
        }
    }

    public class UddiException : Exception
    {
        // The values are the UDDI errno codes
        public enum ErrorType
        {
            E_invalidKeyPassed = 10210,
            E_busy = 10400
        }

        public ErrorType Number;

        public UddiException(ErrorType number, string message) : base(message)
        {
            Number = number;
        }
    }

    /// <summary>
    /// These are three of the UDDI v2 find qualifiers, which also include sortByNameAsc and
    /// andAllKeys; Content turns each into its wire form, e.g. OrAllKeys into orAllKeys.
    /// </summary>
    public enum FindQualifier
    {
        ExactNameMatch,
        CaseSensitiveMatch,
        OrAllKeys
    }

    public class FindQualifierCollection : List<FindQualifier>
    {
    }

    public class StringCollection : List<string>
    {
    }

    public class TModelList
    {
        public List<TModelInfo> TModelInfos;
    }

    public class ServiceList
    {
        public List<ServiceInfo> ServiceInfos;
    }

    public class BusinessList
    {
        public List<BusinessInfo> BusinessInfos;
    }

    public class BusinessDetail
    {
        public List<BusinessEntity> BusinessEntities;
    }

    public class BusinessEntity
    {
        public List<Name> Names;
    }

    public class Name
    {
        public string Text;
    }

    public class ServiceDetail
    {
        public List<BusinessService> BusinessServices;
    }

    public class BusinessService
    {
        public List<BindingTemplate> BindingTemplates;
    }

    public class BindingTemplate
    {
        public AccessPoint AccessPoint;
    }

    public class AccessPoint
    {
        public string Text;
    }
}

namespace Microsoft.Uddi.Api
{
    public class FindTModel
    {
        public string Name;

        public TModelList Send()
        {
            return new TModelList { TModelInfos = Inquire.Send("find_tModel", "tModelInfo", Inquire.Content(null, "name", new[] { Name })).Select(e => new TModelInfo { TModelKey = (string)e.Attribute("tModelKey") }).ToList() };
        }
    }

    public class FindService
    {
        public string BusinessKey;
        public FindQualifierCollection FindQualifiers = new FindQualifierCollection();
        public StringCollection TModelKeys = new StringCollection();
        public StringCollection Names = new StringCollection();

        public ServiceList Send()
        {
            // An empty tModelBag is left out, so that it filters nothing
            return new ServiceList { ServiceInfos = Inquire.Send("find_service", "serviceInfo",
                BusinessKey == null ? null : new XAttribute("businessKey", BusinessKey), Inquire.Content(FindQualifiers, "name", Names),
                TModelKeys.Count == 0 ? null : new XElement(Inquire.Uddi + "tModelBag", Inquire.Content(null, "tModelKey", TModelKeys)))
                .Select(e => new ServiceInfo { Name = (string)e.Element(Inquire.Uddi + "name"),
                    ServiceKey = (string)e.Attribute("serviceKey"), BusinessKey = (string)e.Attribute("businessKey") }).ToList() };
        }
    }

    public class FindBusiness
    {
        public FindQualifierCollection FindQualifiers = new FindQualifierCollection();
        public StringCollection Names = new StringCollection();

        public BusinessList Send()
        {
            return new BusinessList { BusinessInfos = Inquire.Send("find_business", "businessInfo", Inquire.Content(FindQualifiers, "name", Names)).Select(e => new BusinessInfo { BusinessKey = (string)e.Attribute("businessKey") }).ToList() };
        }
    }

    public class GetBusinessDetail
    {
        public StringCollection BusinessKeys = new StringCollection();

        public BusinessDetail Send()
        {
            return new BusinessDetail { BusinessEntities = Inquire.Send("get_businessDetail", "businessEntity",
                Inquire.Content(null, "businessKey", BusinessKeys)).Select(e => new BusinessEntity {
                    Names = e.Elements(Inquire.Uddi + "name").Select(n => new Name { Text = n.Value }).ToList() }).ToList() };
        }
    }

    public class GetServiceDetail
    {
        public StringCollection ServiceKeys = new StringCollection();

        public ServiceDetail Send()
        {
            return new ServiceDetail { BusinessServices = Inquire.Send("get_serviceDetail", "businessService",
                Inquire.Content(null, "serviceKey", ServiceKeys)).Select(e => new BusinessService {
                    BindingTemplates = e.Descendants(Inquire.Uddi + "bindingTemplate").Select(b => new BindingTemplate {
                        AccessPoint = new AccessPoint { Text = (string)b.Element(Inquire.Uddi + "accessPoint") } }).ToList() }).ToList() };
        }
    }
}

namespace Microsoft.Uddi.Business
{
    public class BusinessInfo
    {
        public string BusinessKey;
    }
}

namespace Microsoft.Uddi.Service
{
    public class ServiceInfo
    {
        public string Name;
        public string ServiceKey;
        public string BusinessKey;
    }
}

namespace Microsoft.Uddi.ServiceType
{
    public class TModelInfo
    {
        public string TModelKey;
    }
}
