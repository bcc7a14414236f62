using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using RestSharp;

namespace Enterprise.ServiceModel
{
    /// <summary>
    /// REST client of the server controller behind TInterface. A call goes to {baseUrl}/{controller}/{action}:
    /// controller is the interface name without its leading "I" and trailing "Controller" (IRgController: Rg),
    /// action is the name of the interface method that calls (explicit implementations included).
    /// GET sends the UrlParameters as the query string, POST sends the body as JSON; replies are JSON.
    /// </summary>
    public class RestClientBase<TInterface> : RestClient
    {
        public class UrlParameter
        {
            public UrlParameter(string name, object value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; private set; }
            public object Value { get; private set; }
        }

        private static readonly string ControllerName = ControllerOf(typeof(TInterface).Name);

        public RestClientBase(string baseUrl) : base(baseUrl)
        {
        }

        protected T Get<T>(MethodBase method, params UrlParameter[] parameters)
        {
            return Get<T>(ActionOf(method), parameters);
        }

        protected T Get<T>(string action, params UrlParameter[] parameters)
        {
            return Deserialize<T>(Call(Method.GET, action, null, parameters));
        }

        protected Stream GetStream(MethodBase method, params UrlParameter[] parameters)
        {
            return new MemoryStream(Call(Method.GET, ActionOf(method), null, parameters).RawBytes);
        }

        protected T Post<T>(MethodBase method, object body)
        {
            return Deserialize<T>(Call(Method.POST, ActionOf(method), body));
        }

        protected void Post(MethodBase method, object body)
        {
            Call(Method.POST, ActionOf(method), body);
        }

        private IRestResponse Call(Method verb, string action, object body, params UrlParameter[] parameters)
        {
            var request = new RestRequest(ControllerName + "/" + action, verb);
            foreach (var parameter in parameters)
                request.AddQueryParameter(parameter.Name, Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
            if (body != null)
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            var response = Execute(request);
            if (response.ErrorException != null)
                throw response.ErrorException;
            if (!response.IsSuccessful)
                throw new WebException(string.Format("{0} {1} returned {2} {3}: {4}", verb, response.ResponseUri, (int)response.StatusCode, response.StatusDescription, response.Content));
            return response;
        }

        private static T Deserialize<T>(IRestResponse response)
        {
            return string.IsNullOrEmpty(response.Content) ? default(T) : JsonConvert.DeserializeObject<T>(response.Content);
        }

        private static string ActionOf(MethodBase method)
        {
            return method.Name.Substring(method.Name.LastIndexOf('.') + 1);
        }

        private static string ControllerOf(string interfaceName)
        {
            var name = interfaceName.StartsWith("I") ? interfaceName.Substring(1) : interfaceName;
            return name.EndsWith("Controller") ? name.Substring(0, name.Length - "Controller".Length) : name;
        }
    }
}
