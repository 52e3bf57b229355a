/*
 * Holds a SIP, SIPS or tel address split into display name, user, password, host, port and
 * parameters, and renders it back as text. ParseURIString fills the fields in three regex stages:
 * first display name versus URI, then scheme, address part and parameter string, then user, host
 * and port. After that the parameter string is split on semicolons. The four string properties
 * build on each other. The basic form runs from the scheme to the port, the parameter form appends
 * ";name=value" pairs, and the extended forms wrap that in angle brackets with an optional quoted
 * display name.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using TORTATOR.NET.Tracing;

namespace TORTATOR.NET.SIP
{
    public class SIPURI
    {
        private URIType uriType;
        /// <summary>
        /// 0 means no port, and the basic string then leaves the port out.
        /// </summary>
        private int port = 0;
        private string displayName = "";
        private string user = "";
        private string password = "";
        private string host = "";
        private NameValueCollection parameters = new NameValueCollection();

        public SIPURI()
        {
        }

        public SIPURI(String uriString)
        {
            ParseURIString(uriString);
        }

        public SIPURI(URIType uriType, String displayName, String user, String host)
        {
            this.URIType = uriType;
            this.DisplayName = displayName;
            this.User = user;
            this.Host = host;
        }

        public SIPURI(URIType uriType, String displayName, String user, String password, String host)
        {
            this.URIType = uriType;
            this.DisplayName = displayName;
            this.User = user;
            this.Host = host;
            this.Password = password;
        }

        public SIPURI(URIType uriType, String displayName, String user, String password, String host, int port)
        {
            this.URIType = uriType;
            this.DisplayName = displayName;
            this.User = user;
            this.Host = host;
            this.Password = password;
            this.Port = port;
        }

        public void ParseURI(string uriString)
        {
            ParseURIString(uriString);
        }

        private void ParseURIString(string uriString)
        {
            try
            {
                parameters.Clear();

                // A string with no angle brackets is taken whole as the URI, with no display name.
                // Otherwise the text before "<" becomes the display name, without its quotes. An
                // unquoted name keeps the space before "<", so Desk <sip:100@pbx> gives "Desk ".
                Match uriTypeMatch = Regex.Match(uriString,
                    @"^\s*(?<URI>[^<>]*)$|" +
                    @"^\s*""?(?<DisplayName>[^""<]*)""?\s*(?<URI><?.*)$",
                    RegexOptions.Compiled);
                
                if (uriTypeMatch.Success)
                {
                    displayName = uriTypeMatch.Groups["DisplayName"].Value;

                    // URIStuff stops lazily at the first ";", so everything after it becomes the
                    // parameter string, and an optional final ">" is dropped. For example,
                    // "<sip:100@pbx:5060;lr>" gives scheme sip, URIStuff "100@pbx:5060" and
                    // parameters "lr".
                    uriTypeMatch = Regex.Match(uriTypeMatch.Groups["URI"].Value,
                            @"^\<?(?<URIType>sip|sips|tel)\s*:\s*(?<URIStuff>.*?)(?:;(?<Parameters>.*?))?\>?$",
                            RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    if (uriTypeMatch.Success)
                    {
                        uriType = (URIType)Enum.Parse(typeof(URIType), uriTypeMatch.Groups["URIType"].Value, true);

                        String parameters = uriTypeMatch.Groups["Parameters"].Value;
                        String uriStuff = uriTypeMatch.Groups["URIStuff"].Value;

                        // With an "@", the text before the first "@" is the user and the rest is
                        // the host. A "user:password" pair stays whole in User, because parsing
                        // never sets password. Without an "@", all of it is the host and the user
                        // becomes empty. The port is the digits after the first colon from which
                        // only digits run to the end, so "100@pbx:5060" gives user 100, host pbx,
                        // port 5060.
                        uriTypeMatch = Regex.Match(uriStuff,
                            @"^(?<Username>.*?)@(?<Host>.*?)(?:\:(?<Port>\d*))?$|" +
                            "^(?<Host>.*?)(?:\\:(?<Port>\\d*))?$",
                            RegexOptions.Compiled);

                        if (uriTypeMatch.Success)
                        {
                            user = uriTypeMatch.Groups["Username"].Value;
                            host = uriTypeMatch.Groups["Host"].Value;
                            // An empty Port group, from no colon or a bare trailing colon, leaves
                            // port as it was: 0 on a fresh object, or the earlier value after
                            // ParseURI.
                            if (uriTypeMatch.Groups["Port"].Value.Length > 0)
                            {
                                port = Convert.ToInt32(uriTypeMatch.Groups["Port"].Value);
                            }
                        }

                        // Splitting an empty parameter string yields one empty item, which fails
                        // the match and adds nothing. A flag parameter such as "lr" has no "="
                        // and is kept with an empty value.
                        foreach (String parameter in Regex.Split(parameters, ";", RegexOptions.Compiled))
                        {
                            uriTypeMatch = Regex.Match(parameter,
                                           @"^(?<ParamName>[^=]+?)\s*(?:=\s*(?<ParamValue>.*))?$",
                                           RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace |
                                           RegexOptions.Compiled);
                            if (uriTypeMatch.Success)
                            {
                                this.parameters.Add(uriTypeMatch.Groups["ParamName"].Value,
                                                    uriTypeMatch.Groups["ParamValue"].Value.TrimEnd(new Char[] { '>' }));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Reached when parsing throws, for example on a null string or a port too large
                // for Int32 such as 99999999999. Fields assigned before the throw keep their new
                // values.
                TraceManager.AddTraceMessage(TraceMessageType.Error, "Invalid URI String", uriString, "", "");
            }
        }

        /// <summary>
        /// Basic URI has the URI type, the user, the password, the host, and the port.  
        /// It does not have the DisplayName or the Parameters.
        /// </summary>
        public String BasicURIStringWithoutParameters
        {
            get
            {
                StringBuilder sipURIStringBuilder = new StringBuilder();
                // Lowering with the invariant culture keeps the scheme text independent of the
                // current culture.
                sipURIStringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}:", uriType.ToString().ToLower(CultureInfo.InvariantCulture));

                if (user.Length > 0)
                {
                    sipURIStringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", user);
                }

                // The password follows the user after a colon ("user:password@host"), and the
                // "@" after a non-empty user divides them from the host.
                if (password.Length > 0 || host.Length > 0)
                {
                    if (user.Length > 0)
                    {
                        if (password.Length > 0)
                        {
                            sipURIStringBuilder.Append(":").Append(password);
                        }

                        sipURIStringBuilder.Append("@");
                    }

                    // A password with no user is never written. The port is written only if the
                    // host or password is non-empty, so user 100, host pbx, port 5060 gives
                    // "<scheme>:100@pbx:5060".
                    sipURIStringBuilder.Append(host);

                    if (port != 0)
                    {
                        sipURIStringBuilder.AppendFormat(CultureInfo.InvariantCulture, ":{0}", port);
                    }
                }

                return sipURIStringBuilder.ToString();
            }
        }

        public String BasicURIStringWithParameters
        {
            get
            {
                String result = BasicURIStringWithoutParameters;
                // Keys are emitted in insertion order; a key added twice gives one entry whose
                // value is the comma-joined values, and a flag with an empty value has no "=".
                for (int parameterIndex = 0; parameterIndex < parameters.Count; parameterIndex++)
                {
                    result += ";" + parameters.Keys[parameterIndex] + (parameters[parameters.Keys[parameterIndex]].Length > 0 ? "=" + parameters[parameters.Keys[parameterIndex]] : "");
                }
                return result;
            }
        }

        public String ExtendedURIStringWithParameters
        {
            get
            {
                // The display name is quoted and the URI is always bracketed. For display name
                // Desk this gives "\"Desk\" <scheme:100@pbx;lr>", and Trim touches only the outer
                // whitespace.
                if (DisplayName.Length > 0)
                {
                    return String.Format(CultureInfo.InvariantCulture,
                              "\"{0}\" <{1}>", displayName, BasicURIStringWithParameters).Trim();
                }

                return String.Format(CultureInfo.InvariantCulture,
                              "<{0}>", BasicURIStringWithParameters).Trim();
            }
        }

        public String ExtendedURIStringWithoutParameters
        {
            get
            {
                if (DisplayName.Length > 0)
                {
                    return String.Format(CultureInfo.InvariantCulture,
                              "\"{0}\" <{1}>", displayName, BasicURIStringWithoutParameters).Trim();
                }

                return String.Format(CultureInfo.InvariantCulture,
                              "<{0}>", BasicURIStringWithoutParameters).Trim();
            }
        }

        public String DisplayName
        {
            get { return displayName; }
            // Every backslash is removed on assignment, and a null value throws here.
            // ParseURIString writes the field directly, so names parsed from a string keep their
            // backslashes.
            set { displayName = value; displayName = displayName.Replace("\\", ""); }
        }

        public URIType URIType
        {
            get { return uriType; }
            set { uriType = value; }
        }

        public String User
        {
            get { return user; }
            set { user = value; }
        }

        public String Password
        {
            get { return password; }
            set { password = value; }
        }

        public String Host
        {
            get { return host; }
            set { host = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// This is the live collection, so parameters added here appear in the string properties.
        /// ParseURIString clears it at the start of each parse.
        /// </summary>
        public NameValueCollection Parameters
        {
            get { return parameters; }
        }
    }
}
