using System;
using System.Collections.Specialized;
using System.Text;
using TORTATOR.NET.SIP.Utils;

namespace TORTATOR.NET.SIP.Messages.Headers
{
    /// <summary>
    /// One header line: its name, its value and the ";name=value" parameters after the value.
    /// </summary>
    public class HeaderField
    {
        private string name;
        private string fieldValue = "";
        private NameValueCollection parameters = new NameValueCollection();

        /// <summary>
        /// Parameters are the ";" parts outside quotes and angle brackets, so a URI in
        /// &lt;...&gt; keeps its own parameters in the value.
        /// </summary>
        public HeaderField(string name, string value)
        {
            this.name = name;

            string[] parts = StringUtils.SplitQuotedString(value, ';');
            if (parts.Length > 0)
            {
                this.fieldValue = parts[0].Trim();
            }

            for (int i = 1; i < parts.Length; i++)
            {
                string parameter = parts[i].Trim();
                int equals = parameter.IndexOf('=');
                if (equals < 0)
                {
                    this.parameters.Add(parameter, "");
                }
                else
                {
                    this.parameters.Add(parameter.Substring(0, equals).Trim(), parameter.Substring(equals + 1).Trim());
                }
            }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// The value without its parameters; setting it leaves the parameters as they are.
        /// </summary>
        public string FieldValue
        {
            get { return this.fieldValue; }
            set { this.fieldValue = value; }
        }

        public NameValueCollection Parameters
        {
            get { return this.parameters; }
        }

        /// <summary>
        /// The value and its parameters as on the wire; a parameter with an empty value is
        /// written bare.
        /// </summary>
        public string RawFieldValue
        {
            get
            {
                StringBuilder raw = new StringBuilder(this.fieldValue);
                foreach (string key in this.parameters.AllKeys)
                {
                    raw.Append(';').Append(key);
                    if (this.parameters[key].Length > 0)
                    {
                        raw.Append('=').Append(this.parameters[key]);
                    }
                }
                return raw.ToString();
            }
        }

        public bool ContainsParameter(string parameterName)
        {
            return this.parameters[parameterName] != null;
        }

        /// <summary>
        /// Takes the value and parameters of another field; the name stays.
        /// </summary>
        public void CopyFrom(HeaderField headerField)
        {
            this.fieldValue = headerField.fieldValue;
            this.parameters = new NameValueCollection(headerField.parameters);
        }

        public void CopyValueWithParametersFrom(HeaderField headerField)
        {
            CopyFrom(headerField);
        }
    }
}
