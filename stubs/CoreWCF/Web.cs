// Stands in for CoreWCF (CoreWCF.Web): the attributes the project's service contracts carry.
// They only describe the HTTP route of an operation; RestContractProxy<T> reads them.
using System;

namespace CoreWCF.Web
{
    public enum WebMessageFormat
    {
        Xml,
        Json
    }

    public enum WebMessageBodyStyle
    {
        Bare,
        Wrapped,
        WrappedRequest,
        WrappedResponse
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebGetAttribute : Attribute
    {
        public string UriTemplate { get; set; }
        public WebMessageBodyStyle BodyStyle { get; set; }
        public WebMessageFormat RequestFormat { get; set; }
        public WebMessageFormat ResponseFormat { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebInvokeAttribute : Attribute
    {
        public string Method { get; set; } = "POST";
        public string UriTemplate { get; set; }
        public WebMessageBodyStyle BodyStyle { get; set; }
        public WebMessageFormat RequestFormat { get; set; }
        public WebMessageFormat ResponseFormat { get; set; }
    }
}
