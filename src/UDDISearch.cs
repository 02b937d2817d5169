using System;
using System.Collections.Generic;
using Microsoft.Uddi;
using Microsoft.Uddi.Api;
using System.Windows.Forms;
using System.Threading;

namespace UDDI_Search
{
    /// <summary>
    /// Fill url, business, tmodel and service before calling Search. The three strings are trimmed
    /// or compared, so null values throw.
    /// </summary>
    public class UDDISearch
    {
        // UDDI Server Address
        private string _url;
        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        // The selected business
        private string _business;
        public string business
        {
            get { return _business; }
            set { _business = value; }
        }

        // The designated service(s) (tModel)
        private string _tmodel;
        public string tmodel
        {
            get { return _tmodel; }
            set { _tmodel = value; }
        }

        // Search Service details 
        private string _service;
        public string service
        {
            get { return _service; }
            set { _service = value; }
        }

        // Case sensitive match
        private bool _caseSensitive;
        public bool caseSensitive
        {
            get { return _caseSensitive; }
            set { _caseSensitive = value; }

        }

        // Exact or Partial Match
        private bool _exactMatch;
        public bool exactMatch
        {
            get { return _exactMatch; }
            set { _exactMatch = value; }

        }

        // Initialise the Search Service qualifiers
        private void Init_FindService()
        {
            _qualifiers = new FindQualifierCollection();
            
            // defines the qualifiers for the search 
            if (exactMatch)
                _qualifiers.Add(FindQualifier.ExactNameMatch);
            if (caseSensitive)
                _qualifiers.Add(FindQualifier.CaseSensitiveMatch);

            _qualifiers.Capacity = 1000;

            _tModelKeys = new StringCollection();

            // A null tmodel throws here, before any query is sent; Search reports that as a
            // general error.
            if (tmodel.Trim() != String.Empty)
            {
                // using FindTModel as it is paramterised by the query
                FindTModel findtmodel = new FindTModel();
                // OrAllKeys lets a service match any of the collected tModel keys instead of all
                // of them.
                _qualifiers.Add(FindQualifier.OrAllKeys);
                findtmodel.Name = tmodel;

                try
                {
                    // list of all tModels in the registry matching the query
                    TModelList tList = findtmodel.Send();

                    // When no tModel matches, _tModelKeys stays empty and FindService finds nothing.
                    if (tList.TModelInfos.Count == 0) return;

                    // for each tmodel found add the key to _tModelKeys
                    foreach (Microsoft.Uddi.ServiceType.TModelInfo info in tList.TModelInfos)
                       _tModelKeys.Add(info.TModelKey);
                }
                catch (Exception) 
                { 
                    throw;
                }
            }
        }

  /***************************************************************************
   *       Search method           *
   **********************************/

        // search for service(s)
        public List<List<SVInfo>> Search()
        {
            
            try
            {

                // Inquire is static, so the URL and authentication mode set here apply to every
                // later request from this process.
                Inquire.Url = url;
                Inquire.AuthenticationMode = AuthenticationMode.UddiAuthentication;

                // Initialise the search components 
                Init_FindService();

                // Search with Business provided
                if (business.Trim() != String.Empty)
                {
                    // Explore_Business returns null, with no message, when no business matches the
                    // name.
                    return Explore_Business();
                }

                // Search non-business 
                List<List<SVInfo>> serviceLists = new List<List<SVInfo>>();
                serviceLists.Add( FindService( string.Empty));
                return serviceLists;
                

            }
            catch (UddiException ex)
            {
                string message = String.Empty;

                switch(ex.Number)
                {
                    case UddiException.ErrorType.E_invalidKeyPassed:
                        message = "UDDI exception: Please check that the entered keyword is correct";
                        break;
                    case UddiException.ErrorType.E_busy:
                        message = "UDDI exception: Server is currently busy, please try later.";
                        break;
                    default :
                        message = "Unknown error occured: " + ex.Message.ToString();
                        break;
                }

                MessageBox.Show(message);
                return null;
            }

            catch (ThreadAbortException)    // Search cancelled by user action
            {
               // dont display any messages 
                return null;
            }
            catch (TypeInitializationException ex)  // Manages proxy exception problem when using Microsoft.Uddi.Sdk.dll under Windows 7 
            {
                MessageBox.Show(ex.Message.ToString());
                return null;
            }
            
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                return null;
            }
            finally
            {
            }
        }
        
   /***************************************************************************
   *       FindService method           *
   *                 add(s) all found services to the list      *
   **************************************/
        private List<SVInfo> FindService(string businessKey)

        
        {
            SVInfo svinfo;
            FindService findServices = new FindService();
            // An empty key means the search is not limited to one business.
            if (businessKey != String.Empty)
                findServices.BusinessKey = businessKey;

            // defines what is needed for the search
            findServices.FindQualifiers = _qualifiers;

            // Leaving TModelKeys unset when empty keeps the search from filtering by tModel.
            if(_tModelKeys.Count > 0)

                findServices.TModelKeys = _tModelKeys;
            else if (tmodel.Trim() != String.Empty)
                return new List<SVInfo>();

            // An empty service name becomes "%", which the registry treats as a wildcard, so every
            // service is matched. A null service fails here and the call throws.
            string name = service == string.Empty ? "%" : service;
       
            findServices.Names.Add(name.Trim());

            try
            {
                ServiceList sList = findServices.Send();

                if (sList == null) return null;

                // list of all service(s)       
                List<SVInfo> sInfoList = new List<SVInfo>();

                // For each service found in the query

                foreach (Microsoft.Uddi.Service.ServiceInfo info in sList.ServiceInfos)
                {   
                    // svinfo is a struct, so each Add copies the values and reusing the same local
                    // across iterations is fine.
                    svinfo.name = info.Name;
                    svinfo.key = info.ServiceKey;
                    svinfo.businesskey = info.BusinessKey;


                    // get business name for each service

                    GetBusinessDetail businessDetail = new GetBusinessDetail();
                    businessDetail.BusinessKeys.Add(info.BusinessKey);
                    BusinessDetail business = businessDetail.Send();
                    // Only the first name of the first returned business is used.
                    svinfo.businessname = business.BusinessEntities[0].Names[0].Text;
                    

                    // get endpoint for each service
                    GetServiceDetail serviceDetail = new GetServiceDetail();
                    serviceDetail.ServiceKeys.Add(info.ServiceKey);
                    ServiceDetail detail = serviceDetail.Send();
                    // Only the first binding's access point is kept; a service with no binding has none.
                    svinfo.endpoint = detail.BusinessServices[0].BindingTemplates.Count == 0 ? null
                        : detail.BusinessServices[0].BindingTemplates[0].AccessPoint.Text;
                    

                     // finally add to the service list
                    sInfoList.Add(svinfo);
                }

                return sInfoList;
            }
            catch (Exception )
            {
              
                throw;
            }
        }

            /***************************************************************************
          *       Explore_Business   *
          *    get business key for all relevant businesses      *
          **************************/

        private List<List<SVInfo>> Explore_Business()
        {

            // define the business mathcing the query

            FindBusiness findBusinesses = new FindBusiness();

            findBusinesses.Names.Add(business.Trim());

            findBusinesses.FindQualifiers.Add(FindQualifier.OrAllKeys);


            // Search business registry
            try
            {

                // List of all valid business(s)
                BusinessList businessList = findBusinesses.Send();

                // if no businesses found
                if (0 == businessList.BusinessInfos.Count)
                    return null;

                List<List<SVInfo>> serviceLists = new List<List<SVInfo>>();
                                
                // For each business find each service - 'explore each busines'
                foreach (Microsoft.Uddi.Business.BusinessInfo info in businessList.BusinessInfos)
                {
                    // Businesses without a key are skipped, so the outer list can be shorter than
                    // the number of matches.
                    if(info.BusinessKey != null)
                    serviceLists.Add(FindService(info.BusinessKey));
                }
                
                return serviceLists;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                return null;
            }
        }

        private StringCollection _tModelKeys = null;
        private FindQualifierCollection _qualifiers = null;
    }

    /// <summary>
    /// One row of search output; fields are filled from separate inquiries per service.
    /// </summary>
    public struct SVInfo
    {
        public string name;
        public string key;
        public string endpoint;
        public string businesskey;
        public string businessname;
    }
}
