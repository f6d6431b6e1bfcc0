using System;
using System.Text;
using System.Net;
using System.IO;
using System.Collections.Generic;

namespace PrintScoutClient.Html
{
    public class HtmlVerifier
    {
        public bool UseProxy { get; set; }
        public bool ProxyAuto { get; set; }
        public string ProxyAddress { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Lê o html da url e faz a busca pelas initialStrings e finalString
        /// </summary>
        public string Do(string url, string[] initialStrings, string finalString)
        {
            return Do(null, url, initialStrings, finalString);
        }

        /// <summary>
        /// Reads the page from url only when contentHtml is null or empty, so a caller can pass
        /// prefetched HTML to skip the request.
        /// </summary>
        public string Do(string contentHtml, string url, string[] initialStrings, string finalString)
        {
            if (string.IsNullOrEmpty(contentHtml))
            {
                contentHtml = ReadHtml(url);
            }

            // Empty markers are dropped before the search; if none remain, SearchHtml fails on an
            // empty array.
            List<string> initialStringsFinal = new List<string>();
            foreach (string s in initialStrings)
            {
                if (string.IsNullOrEmpty(s) == false)
                {
                    initialStringsFinal.Add(s);
                }
            }
            initialStrings = initialStringsFinal.ToArray();

            // Each marker is searched only in the text after the previous one, so markers chain in
            // order rather than matching anywhere.
            string temp = SearchHtml(contentHtml, initialStrings, 0, new List<string>());
            // The end marker is looked for after the last start marker, so the result is the text
            // between them.
            int indexFinal = temp.IndexOf(finalString);
            if(indexFinal == -1)
            {
                throw new Exception("String final não encontrada: " + finalString);
            }

            // Only one leading and one trailing CR/LF run is trimmed; spaces and tabs are kept.
            return temp.Substring(0, indexFinal).TrimStart('\r').TrimStart('\n').TrimEnd('\r').TrimEnd('\n');
        }

        /// <summary>
        /// True only when both strings appear somewhere in the page, in any order; an empty url
        /// gives false without a request.
        /// </summary>
        public bool FindWords(string url, string initialStrings, string finalString)
        {
            string content = "";
            bool result = false;

            if (string.IsNullOrEmpty(url) == false)
            {
                content = this.ReadHtml(url);

                if (content.Contains(initialStrings) && content.Contains(finalString))
                {
                    result = true;
                }
            }

            return result;
        }


        public string ReadHtml(string url)
        {
            string result = String.Empty;

            // A url with no scheme is given plain HTTP; the check ignores case.
            if (url.ToUpper().StartsWith("HTTP://") == false && url.ToUpper().StartsWith("HTTPS://") == false)
            {
                url = "HTTP://" + url;
            }

            // Create the initial request
            WebRequest request = HttpWebRequest.Create(url);
	
			// If using proxy
			if (ProxyAuto == false)
			{
	            // When ProxyAuto is set, the request keeps its default proxy and these settings
	            // are ignored.
	            if (UseProxy == true)
	            {
	                // Create a proxy object
	                WebProxy proxy = new WebProxy(ProxyAddress, ProxyPort);
	
	                request.Proxy = proxy; // Assign the proxy to the request object
	
	                // Some proxies require username and password
	                // If the username was set,
	                // assume that the password must also be set.
	                if (string.IsNullOrEmpty(ProxyUser) == false)
	                {
	                    // Create credential object using settings values
	                    proxy.Credentials = new NetworkCredential(ProxyUser, ProxyPassword);
	                }
	            }
	            else
	            {
	                // Setting null bypasses any system proxy and connects directly.
	                request.Proxy = null; // Clear out the proxy property.
	            }
			}

            // Send the request and get the response; the using blocks release it also on error.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // Get the response stream.
                Stream streamResponse = response.GetResponseStream();

                // Create the stream reader.
                using (StreamReader reader = new StreamReader(streamResponse, System.Text.Encoding.UTF8))
                {
                    // The body is always decoded as UTF-8, whatever charset the server declares.
                    result = reader.ReadToEnd();
                }
            }

            return result;
        }

        /// <summary>
        /// Faz a pesquisa do html
        /// </summary>
        private string SearchHtml(string html, string[] initialString, int indexArray, List<string> listString)
        {
            // Throws when the marker at indexArray is missing, so a whole search fails at the
            // first unmatched marker.
            int indexInitial = html.IndexOf(initialString[indexArray]);
            if (indexInitial == -1)
            {
                throw new Exception("String inicial não encontrada: " + initialString[indexArray]);
            }

            // Keeps only the text after the marker, so the next call searches from there.
            string substring = html.Substring(indexInitial + initialString[indexArray].Length);
			
            listString.Add(substring);
            
            if(indexArray < initialString.Length -1)
            {
                SearchHtml(substring, initialString, indexArray +1, listString);
            }
            
            // The last list entry is the text after the final marker, filled by the deepest
            // recursive call.
            return listString[listString.Count -1];
        }
    }
}
