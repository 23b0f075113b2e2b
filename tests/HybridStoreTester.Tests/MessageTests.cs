/*
 * Deserializes a SOAP 1.1 list-schemes reply through OBTARIX.ListSchemesResponse and checks that
 * HsSchemeInfo items written in the data-contract namespace are read, in order.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using OBTARIX;
using Xunit;

namespace HybridStoreTester.Tests
{
    public class MessageTests
    {
        [Fact]
        public void ListSchemesResponseReadsTheItemsInTheServiceNamespace()
        {
            // The service writes the items in their data contract's namespace.
            const string body = "<ListSchemesResponse xmlns=\"http://tempuri.org/\">" +
                "<ListSchemesResult xmlns:a=\"http://schemas.datacontract.org/2004/07/HybridStore.API\">" +
                "<a:HsSchemeInfo><a:Name>Archive</a:Name><a:SchemeId>3</a:SchemeId></a:HsSchemeInfo>" +
                "<a:HsSchemeInfo><a:Name>Mail</a:Name><a:SchemeId>5</a:SchemeId></a:HsSchemeInfo>" +
                "</ListSchemesResult></ListSchemesResponse>";
            const string action = "http://tempuri.org/IHybridStore/ListSchemesResponse";
            // The response type is looked up by name in the assembly of HsSchemeInfo, throwing if
            // it is absent. The converter reads it with XmlSerializer formatting under the same
            // action as the message.
            var type = typeof(HsSchemeInfo).Assembly.GetType("OBTARIX.ListSchemesResponse", true);
            var converter = TypedMessageConverter.Create(type, action, new XmlSerializerFormatAttribute());

            var response = converter.FromMessage(Message.CreateMessage(MessageVersion.Soap11, action, XmlReader.Create(new StringReader(body))));

            // ListSchemesResult is read by name through FormDriver.Get, and both items must come
            // back, 3 before 5.
            var schemes = (HsSchemeInfo[])FormDriver.Get(response, "ListSchemesResult");
            Assert.Equal(new[] { "3 Archive", "5 Mail" }, schemes.Select(s => $"{s.SchemeId} {s.Name}"));
        }
    }
}
