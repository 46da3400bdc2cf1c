/*
 * Synchronizes a handheld client with a SOAP service. Synchronizer.DoDataExchange keeps the passed
 * CommunicatorData in a field and builds an outgoing DataSet from local files. It sends that
 * DataSet with two download flags, writes the files the server returns over the local copies, and
 * restores the new-invoice and new-customer files from their templates when they differ. Change
 * detection rests on FileID values in XML files and on the first line of each text file. Caught
 * errors go to the logging callback, and CheckIISAlive is a separate connectivity probe.
 */
using System;
using System.IO;

using System.Data;
using System.Xml;
using PelsaRa.KWSLight102;


namespace PelsaRa
{
    /// <summary>
    /// Logging callback: Synchronizer passes it the text of each exception it catches, and
    /// CheckIISAlive adds a connection-failure prefix first.
    /// </summary>
    public delegate void delegWriteToLog(string str);
    public delegate void delegFirst();
    public delegate void delegSecond(string Message, bool Success);

    /// <summary>
    /// Paths and settings for one exchange; every path must point to an existing file, otherwise
    /// that step is logged and skipped, and the exchange fails when the outgoing data can't be
    /// built.
    /// </summary>
    public struct CommunicatorData 
    {
        public string URL;
        public string PriceFilePath;
        public string BalanceFilePath;
        public string CustomersFilePath;
        public string DebtsFilePath;

        public string DataContainerXSD;
        public string NewCustomersXMLFilePath;
        public string NewCustomersXSDFilePath;
        public string NewInvoicesXMLFilePath;
        public string NewInvoicesXSDFilePath;
        public string UsersXMLFilePath;
        public string UsersXSDFilePath;
        public string CustomersTemplFilePath;
        public string InvoicesTemplFilePath;
        public string PDAName;
    }

    /// <summary>
    /// Outcome of DoDataExchange or CheckIISAlive; Message joins the server's text with locally
    /// built text, and Success stays false unless the call reaches its end or the server reports
    /// success.
    /// </summary>
    public struct DataExchangeResult
    {
        public string Message;
        public bool Success;
    }

    public class Synchronizer
    {

        #region Fields

        /// <summary>
        /// Copy of the settings from the latest DoDataExchange call; every private helper reads its
        /// paths from here, so DoDataExchange must assign it before they run.
        /// </summary>
        private CommunicatorData m_communData;

		private delegWriteToLog m_pfWriteErrLog;

        #endregion
      
        #region Constructors
       
        /// <summary>
        /// WriteLog must not be null, because every catch block in the class invokes it without a
        /// check.
        /// </summary>
        public Synchronizer(delegWriteToLog WriteLog)
		{
            m_pfWriteErrLog = WriteLog; 
		}
        #endregion
        #region Methods
        /// <summary>
        /// Runs one exchange in a fixed order: build the request, call the service, reset the
        /// new-item files, then write the received files. A failed build or call returns early with
        /// Success false and leaves local files untouched. After a successful call, errors from
        /// ResetNewItems and from each file write are only logged, and Success is set true.
        /// </summary>
        public DataExchangeResult DoDataExchange(bool PriceBalance,bool CustDebts, CommunicatorData CommunicationData,string ReleaseID,string PDA)
        {
            DataExchangeResult result;
            result.Success = false; 
            result.Message = "";
            
            m_communData = CommunicationData;
            
            KWSLight102.FileExchange service = new KWSLight102.FileExchange();
            // Swaps the default host-and-folder prefix of the proxy address for
            // CommunicationData.URL and keeps the service file name after it, so URL is the base
            // address without that file name.
            service.Url =  service.Url.Replace("http://localhost/light102", CommunicationData.URL);
            KWSLight102.WebMessage msg = new KWSLight102.WebMessage();
            msg.ds = new DataSet();
            msg.Message = CommunicationData.PDAName;
            msg.bSuccess = false; 
            // Runs outside the try and only logs its errors; without the schema the NewInvoices,
            // NewCustomers and IDs tables don't exist, so FillingDSToSend throws on the first
            // table it touches, which ends the exchange.
            DSReadingSchema(ref msg.ds, m_communData.DataContainerXSD);
             
            KWSLight102.WebMessage res = new KWSLight102.WebMessage();
            
            try
            {
                FillingDSToSend(ref msg.ds);
                res = service.PDAExchangeWithDownloadOptions(PriceBalance,CustDebts,msg,ReleaseID,PDA);

                if (!res.bSuccess)
                {
                    result.Message = " Произошла ошибка! Данные не были обновлены!";
                    result.Message = res.Message + result.Message; 
                    return result;
                }
            }
            catch( Exception e )
            {
                // res is still the empty WebMessage created above when the data can't be built or
                // the call throws, so its Message adds nothing here.
                result.Message = res.Message + " Произошла ошибка: " + e.Message + " Данные не были обновлены!";
                m_pfWriteErrLog(e.Message);
                return result;
            }
            
            try
            {
                // Runs only after the server accepted the request, so the pending invoices and
                // customers just sent are replaced by their templates; on the next exchange the
                // IDs then match and nothing is attached.
                ResetNewItems();
            }
            catch (Exception e)
            {
                m_pfWriteErrLog(e.Message);
            }
            result.Message = WriteNewItems(ref res.ds); 
            result.Success = true; 
            result.Message = res.Message + result.Message; 
            return result; 
        }

        /// <summary>
        /// Fills the request DataSet, whose tables come from the container schema. A pending
        /// invoices or customers file is attached only when its FileID differs from its template's.
        /// For example, a template FileID of 0 and a new-file FileID of 5 add one row with ID 5 and
        /// the file's bytes, while equal IDs add nothing. An unreadable ID comes back as an empty
        /// string, so two unreadable files count as equal.
        /// </summary>
        private void FillingDSToSend(ref DataSet ds)
        {
            try 
            {
                string InvoicesTemplID = GetXMLFileID(m_communData.InvoicesTemplFilePath, m_communData.NewInvoicesXSDFilePath, "file" );
                string NewInvoicesXMLFileID = GetXMLFileID(m_communData.NewInvoicesXMLFilePath, m_communData.NewInvoicesXSDFilePath, "file" );
      
                if (InvoicesTemplID != NewInvoicesXMLFileID)
                {
                    DataRow dr = ds.Tables["NewInvoices"].NewRow(); 
                    dr["ID"] = GetXMLFileID(m_communData.NewInvoicesXMLFilePath, m_communData.NewInvoicesXSDFilePath, "file" ); 
                    AddFileContent(ref dr, "fileContent", m_communData.NewInvoicesXMLFilePath);    
                    ds.Tables["NewInvoices"].Rows.Add(dr);
                }
      

                string CustTemplID = GetXMLFileID(m_communData.CustomersTemplFilePath, m_communData.NewCustomersXSDFilePath, "file" );
                string NewCustXMLFileID = GetXMLFileID(m_communData.NewCustomersXMLFilePath, m_communData.NewCustomersXSDFilePath, "file" );
      
                if (CustTemplID != NewCustXMLFileID)
                {
                    DataRow dr = ds.Tables["NewCustomers"].NewRow(); 
                    dr["ID"] = GetXMLFileID(m_communData.NewCustomersXMLFilePath, m_communData.NewCustomersXSDFilePath, "file" ); 
                    AddFileContent(ref dr, "fileContent", m_communData.NewCustomersXMLFilePath);    
                    ds.Tables["NewCustomers"].Rows.Add(dr);
                }
      
                // One IDs row is always added, holding the first line of each of the four text
                // files and the FileID of the users XML.
                DataRow drc = ds.Tables["IDs"].NewRow();
                drc["PriceID"] = GetTextFileID(m_communData.PriceFilePath);  
                drc["BalanceID"] = GetTextFileID(m_communData.BalanceFilePath);  
                drc["CustomersID"] = GetTextFileID(m_communData.CustomersFilePath);  
                drc["DebtsID"] = GetTextFileID(m_communData.DebtsFilePath);  
                drc["UsersID"] = GetXMLFileID(m_communData.UsersXMLFilePath, m_communData.UsersXSDFilePath, "file" );  
                ds.Tables["IDs"].Rows.Add(drc);
            }

            catch( Exception e )
            {
                m_pfWriteErrLog(e.Message);
                throw;
            }
        }
        /// <summary>
        /// Returns the trimmed first line of a text file as that file's ID. Nothing is caught here:
        /// a missing file throws, and an empty file makes ReadLine return null so Trim throws;
        /// inside FillingDSToSend either one aborts the exchange.
        /// </summary>
        public string GetTextFileID(string TextFilePath)
        {
            string resValue = "";
            
            using (StreamReader sr = new StreamReader(TextFilePath))
            {
                resValue = sr.ReadLine().Trim();
                sr.Close();
            }
            return resValue;
        }
        /// <summary>
        /// Returns FileID from the first row of table RootTable after loading the XML with its
        /// schema. It returns an empty string when the table has no rows, doesn't exist or failed
        /// to load; a missing table makes ds.Tables return null, and the resulting exception is
        /// caught and logged.
        /// </summary>
        private string GetXMLFileID(string XMLFilePath, string XSDFilePath, string RootTable)
        {
            string resValue = "";

            DataSet ds = new DataSet();
            DSInitialization(ref ds,XMLFilePath, XSDFilePath);
            try
            {
                if (ds.Tables[RootTable].Rows.Count != 0)
                {
                    DataRow dr = ds.Tables[RootTable].Rows[0];
                    resValue = dr["FileID"].ToString();
                }

            }
            catch (Exception e)
            {
                m_pfWriteErrLog(e.Message);
            }
            return resValue;
        }

        private void DSReadingSchema(ref DataSet ds, string XSDFilePath)
        {
            try 
            {
                using (FileStream fss = new FileStream(XSDFilePath, FileMode.Open, FileAccess.Read))
                {
                    XmlTextReader xrds = new XmlTextReader(fss);
                    xrds.XmlResolver = null;
                    ds.ReadXmlSchema(xrds);
                    xrds.Close(); 
                    fss.Close();
                }
            }
            catch (Exception e)
            {
                m_pfWriteErrLog(e.Message);
            }
        }

        /// <summary>
        /// Both files are opened before anything is read, so if either is missing nothing is
        /// loaded. The schema is read first so the XML data fills the tables and column types it
        /// defines; errors are logged and the DataSet stays as far as it got.
        /// </summary>
        private void DSInitialization(ref DataSet ds,string XMLFilePath, string XSDFilePath)
        {
            try 
            {
                using (FileStream fsr = new FileStream(XMLFilePath, FileMode.Open, FileAccess.Read))
                using (FileStream fss = new FileStream(XSDFilePath, FileMode.Open, FileAccess.Read))
                {
                    XmlTextReader xrds = new XmlTextReader(fss);
                    xrds.XmlResolver = null;
                    ds.ReadXmlSchema(xrds);
                    xrds.Close(); 
                    fss.Close();
         
                    XmlTextReader xrdr = new XmlTextReader(fsr);
                    xrdr.XmlResolver = null;
                    ds.ReadXml(xrdr);
                    xrdr.Close(); 
                    fsr.Close();
                }
            }
            catch (Exception e)
            {
                m_pfWriteErrLog(e.Message);
            }
        }
        /// <summary>
        /// Stores a file's whole content as a byte array in one column. File.Open with only a mode
        /// opens for read and write without sharing, so a read-only or locked file throws. The
        /// error is logged and rethrown, which fails the exchange.
        /// </summary>
        private void AddFileContent(ref DataRow dr, string ColumnName, string FilePath) 
        { 
            try 
            { 
                Stream s = File.Open(FilePath,FileMode.Open); 
                byte[] b = new byte[s.Length]; 
                s.Read(b,0,(int)s.Length); 
                s.Close(); 
                dr[ColumnName]= b ; 
            } 
            catch (Exception e) 
            { 
                m_pfWriteErrLog(e.Message);
                throw;
            }
        } 

        /// <summary>
        /// Writes each file the server sent to its local path and returns a message listing them; a
        /// DBNull column means that file wasn't sent. The message is reset for each row, so only
        /// the last row is described, and no rows give an empty string. Example: a row with only
        /// Price and Debts set writes those two files and lists both.
        /// </summary>
        private string WriteNewItems(ref DataSet ds) 
        { 
            string resMessage = ""; 
            foreach (DataRow dr in ds.Tables["Files"].Rows) 
            { 
                resMessage = "Получены новые "; 
  
                if (dr["Customers"] != System.DBNull.Value) 
                { 
                    byte[] customersFilebyte = (byte[])dr["Customers"]; 
                    WriteBytes(m_communData.CustomersFilePath,ref customersFilebyte); 
                    resMessage = resMessage + "список заказчиков; "; 
                } 
  
                if (dr["Price"] != System.DBNull.Value) 
                { 
                    byte[] pricefilebyte = (byte[])dr["Price"]; 
                    WriteBytes(m_communData.PriceFilePath,ref pricefilebyte); 
                    resMessage = resMessage + "прайс; "; 
                } 
  
                if (dr["GoodsBalance"] != System.DBNull.Value) 
                { 
                    byte[] balancefilebyte = (byte[])dr["GoodsBalance"]; 
                    WriteBytes(m_communData.BalanceFilePath,ref balancefilebyte); 
                    resMessage = resMessage + "остатки; "; 
                } 
  
                if (dr["Debts"] != System.DBNull.Value) 
                { 
                    byte[] debtsfilebyte = (byte[])dr["Debts"]; 
                    WriteBytes(m_communData.DebtsFilePath,ref debtsfilebyte); 
                    resMessage = resMessage + "данные задолженностей; "; 
                } 
                if (dr["Users"] != System.DBNull.Value) 
                { 
                    byte[] usersfilebyte = (byte[])dr["Users"]; 
                    WriteBytes(m_communData.UsersXMLFilePath,ref usersfilebyte); 
                    resMessage = resMessage + "список пользователей КПК. "; 
                } 
                
            } 
            return resMessage; 
        } 

        /// <summary>
        /// Replaces the file by deleting it and creating it anew with the given bytes; errors are
        /// logged, not thrown, and a failure after the delete leaves no file at that path.
        /// </summary>
        private void WriteBytes(string FilePath, ref byte[] FileContent) 
        { 
            try 
            { 
                if (File.Exists(FilePath)) 
                { 
                    File.Delete(FilePath); 
                } 
                using (FileStream fs = File.Create(FilePath))
                {
                    fs.Write(FileContent,0,FileContent.Length); 
                    fs.Close(); 
                }
            } 
            catch (Exception e ) 
            { 
                m_pfWriteErrLog(e.Message);
            } 
        } 

        /// <summary>
        /// Copies each template over its new-item file when their FileIDs differ, using the same
        /// comparison as FillingDSToSend. File.Copy errors aren't caught here, so a failed invoices
        /// copy also skips the customers copy, and DoDataExchange logs the error.
        /// </summary>
        private void ResetNewItems() 
        { 
            string InvoicesTemplID = GetXMLFileID(m_communData.InvoicesTemplFilePath, m_communData.NewInvoicesXSDFilePath, "file" ); 
            string NewInvoicesXMLFileID = GetXMLFileID(m_communData.NewInvoicesXMLFilePath, m_communData.NewInvoicesXSDFilePath, "file" ); 
  
            if (InvoicesTemplID != NewInvoicesXMLFileID) 
            { 
                File.Copy(m_communData.InvoicesTemplFilePath, m_communData.NewInvoicesXMLFilePath, true);  
                  
            }
	  
            string CustTemplID; 
            string NewCustXMLFileID = GetXMLFileID(m_communData.NewCustomersXMLFilePath, m_communData.NewCustomersXSDFilePath, "file" ); 
            CustTemplID = GetXMLFileID(m_communData.CustomersTemplFilePath, m_communData.NewCustomersXSDFilePath, "file" ); 
            if (CustTemplID != NewCustXMLFileID) 
            { 
                File.Copy(m_communData.CustomersTemplFilePath, m_communData.NewCustomersXMLFilePath, true);  
            }
        } 
        #endregion
        
        /// <summary>
        /// Probes the service with HelloWorld, passing PDA and ReleaseID, and returns the server's
        /// message and flag; any exception, such as a connection failure, gives Success false with
        /// the error text.
        /// </summary>
        public DataExchangeResult CheckIISAlive(string Url,string PDA,string ReleaseID)
        {
            DataExchangeResult result;
            result.Message="";
            result.Success = false;
            try 
            {
                KWSLight102.FileExchange service = new KWSLight102.FileExchange();
                service.Url =  service.Url.Replace("http://localhost/light102", Url);
                KWSLight102.WebMessage res = service.HelloWorld(PDA,ReleaseID);
                result.Message = res.Message; 
                result.Success = res.bSuccess;
            }
            catch (Exception e) 
            {
                m_pfWriteErrLog("Ошибка соединения с веб сервером " + e.Message);
                result.Message = "Ошибка соединения с веб сервером " + e.Message; 
                result.Success = false;                
            }
            return result;
        }
    } 
}
