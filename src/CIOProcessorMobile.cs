/*
 * Loads an XSD schema file into a caller's DataSet and returns true on success or false on any
 * failure, swallowing the exception; the class keeps no state, so calls are independent.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;

namespace PelsaRa
{
    public class CIOProcessorMobile
    {
        #region Constructors
       
        public CIOProcessorMobile()
		{
		}
        #endregion
        #region Methods
        public bool DSReadingSchema(ref DataSet ds, string XSDFilePath)
        {
            bool bRes = true;   
            try
            {
                using (FileStream fss = new FileStream(XSDFilePath, FileMode.Open, FileAccess.Read))
                {
                    XmlTextReader xrds = new XmlTextReader(fss);
                    // Clearing the resolver means the reader fetches no external entities or DTDs
                    // while the schema is read.
                    xrds.XmlResolver = null;
                    ds.ReadXmlSchema(xrds);
                    xrds.Close(); 
                    fss.Close();
                }
            }
            catch (Exception)
            {
                bRes = false;
            }
            return bRes;
        }
        #endregion
   }
}
