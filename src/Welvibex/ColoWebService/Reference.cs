/*
 * Declares the SOAP contract of a web service that checks user credentials and lists terminal
 * servers, along with its XML-serialized reply types, and a WCF client whose two methods pass each
 * call straight to the channel that ClientBase opens.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Welvibex.ColoWebService
{
   [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "ColoWebService.WebServiceSoap")]
   [XmlSerializerFormat]
   public interface WebServiceSoap
   {
      /// <summary>
      /// ReplyAction "*" accepts a reply whatever its action header.
      /// </summary>
      [OperationContract(Action = "http://tempuri.org/verifyUserCredentials", ReplyAction = "*")]
      Response verifyUserCredentials(string userName, string password);

      [OperationContract(Action = "http://tempuri.org/getTSServers", ReplyAction = "*")]
      List<BestServerEntry> getTSServers();
   }

   public class Response
   {
      public bool Sucsess { get; set; }
      public List<string> Errors { get; set; }
      public bool AllowMultiSession { get; set; }
   }

   public class BestServerEntry
   {
      public int index { get; set; }
      public string name { get; set; }
      public string serverName { get; set; }
      public int numberOfUsers { get; set; }
   }

   /// <summary>
   /// No constructor takes an address, so the endpoint and binding come from the configuration
   /// entry named ColoWebService.WebServiceSoap.
   /// </summary>
   public class WebServiceSoapClient : ClientBase<WebServiceSoap>, WebServiceSoap
   {
      public Response verifyUserCredentials(string userName, string password)
      {
         return Channel.verifyUserCredentials(userName, password);
      }

      public List<BestServerEntry> getTSServers()
      {
         return Channel.getTSServers();
      }
   }
}
