/*
 * Loads an XML file, points its root element at a given schema file through the xsi namespace
 * declaration and noNamespaceSchemaLocation, then re-reads the document through a
 * schema-validating reader. load_doc_and_schema must succeed before perform_validation, which runs
 * adjust_document at most once per loaded document. Failures are appended to cErrMsgs rather than
 * thrown, while schema messages are gathered in cValidationMsgs by the event handler and copied
 * out to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace libXMLParser
{
  public class MyXMLSchemaValidator
  {
    private void init()
    {
      cErrMsgs            = new List<string>();
      cValidationMsgs     = new List<string>();
      cIsAdjusted         = false;
    } // end of init

    private XmlDocument  cDocument           = null;
    private string       cSchemaDocFileName  = null;
    private List<string> cErrMsgs            = null;
    private List<string> cValidationMsgs     = null;
    /// <summary>
    /// Set once the root carries the schema attributes, and reset by each successful load so a new
    /// document is adjusted again.
    /// </summary>
    private bool         cIsAdjusted;

    public MyXMLSchemaValidator()
    {
      init();
    } // end of Constructor

    public MyXMLSchemaValidator(string aXmlDocFileName, string aSchemaDocFileName)
    {
      init();
      // The boolean result is dropped here, so a failed load shows only through get_last_err_msg
      // or get_err_msgs.
      load_doc_and_schema(aXmlDocFileName, aSchemaDocFileName);
    } // end of Constructor

    public bool load_doc_and_schema(string aXmlDocFileName, string aSchemaDocFileName)
    {
      try
      {
        cErrMsgs.Clear();
        cDocument = new XmlDocument();
        // With a null resolver, Load does not resolve external resources the file refers to.
        cDocument.XmlResolver = null;
        cDocument.Load(aXmlDocFileName);
        cSchemaDocFileName = aSchemaDocFileName;
        cIsAdjusted = false;
        return true;
      }
      catch(Exception ex)
      {
        cErrMsgs.Add("MyXMLSchemaValidator.load_doc_and_schema: " + ex.Message);
        return false;
      }
    } // end of load_doc_and_schema

    public string get_last_err_msg()
    {
      // Returns the newest entry, or placeholder text when the list is empty.
      if (cErrMsgs.Count != 0)
        return cErrMsgs[cErrMsgs.Count - 1];
      else
        return "No error message!";
    } // end of get_last_err_msg

    public List<string> get_err_msgs()
    {
      // The live list is returned, so callers see later additions and can clear it.
      return cErrMsgs;
    } // end of get_err_msgs

    private bool adjust_document()
    {
      XmlNode root_node, xsi_attribute;
      XmlAttribute adjustment_attribute;
      XmlNode schema_location_attribute;

      if (cIsAdjusted)
        return true;
      if (cDocument == null)
      {
        cErrMsgs.Add("MyXMLSchemaValidator.adjust_document failed: Document is null");
        return false;
      }
      if (cSchemaDocFileName == null)
      {
        cErrMsgs.Add("MyXMLSchemaValidator.adjust_document failed: Schema file name is null");
        return false;
      }
      try 
      {
        root_node = cDocument.DocumentElement;
        if (root_node == null)
        {
          cErrMsgs.Add("MyXMLSchemaValidator.adjust_document failed: Root element does not exist");
          return false;
        }
        // An existing declaration is overwritten, otherwise one is appended, so the root ends up
        // declaring the xsi prefix either way.
        xsi_attribute = root_node.Attributes.GetNamedItem("xmlns:xsi");
        if (xsi_attribute != null)
          xsi_attribute.Value = "http://www.w3.org/2001/XMLSchema-instance";
        else
        {
          adjustment_attribute = cDocument.CreateAttribute("xmlns:xsi");
          adjustment_attribute.Value = "http://www.w3.org/2001/XMLSchema-instance";
          root_node.Attributes.Append(adjustment_attribute);
        }
        schema_location_attribute = root_node.Attributes.GetNamedItem("xsi:noNamespaceSchemaLocation");
        if (schema_location_attribute != null)
          schema_location_attribute.Value = cSchemaDocFileName;
        else
        {
          // The three-argument overload puts the attribute in the schema instance namespace, so it
          // serialises as xsi:noNamespaceSchemaLocation.
          adjustment_attribute = cDocument.CreateAttribute("xsi", "noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
          adjustment_attribute.Value = cSchemaDocFileName;
          root_node.Attributes.Append(adjustment_attribute);
        }
        cIsAdjusted = true;
        return true;
      }
      catch(Exception ex)
      {
        cErrMsgs.Add("MyXMLSchemaValidator.adjust_document failed: " + ex.Message);
        return false;
      }
    } // end of adjust_document

    private void validation_event(object aSource, ValidationEventArgs aArgs)
    {
      // Called by the validating reader for each error or warning; because a handler is attached,
      // schema errors land here instead of being thrown from Load.
      cValidationMsgs.Add(aArgs.Message);
    } // end of validation_event

    public bool perform_validation(out List<string> aValidationMsgs)
    {
      XmlReader text_reader;
      XmlValidatingReader validating_reader;
      StringReader string_reader;

      aValidationMsgs = new List<string>();

      if (!adjust_document())
      {
        cErrMsgs.Add("MyXMLSchemaValidator.perform_validation failed: adjust_document failed!");
        return false;
      }
      try
      {
        // Validation runs on the serialised text of the in-memory document, so the adjusted root
        // attributes are part of what is read.
        string_reader = new StringReader(cDocument.OuterXml);
        text_reader = new XmlTextReader(string_reader);
        validating_reader = new XmlValidatingReader(text_reader);
        validating_reader.ValidationType = ValidationType.Schema;
        // A null target namespace registers the schema for elements without a namespace.
        validating_reader.Schemas.Add(null, cSchemaDocFileName);
        cValidationMsgs.Clear();
        validating_reader.ValidationEventHandler += new ValidationEventHandler(validation_event);
        // Load replaces the document with the validated parse; true means validation ran, not that
        // it passed, which the caller judges from aValidationMsgs.
        cDocument.Load(validating_reader);
        aValidationMsgs.AddRange(cValidationMsgs);
        return true;
      }
      catch(Exception ex)
      {
        cErrMsgs.Add(ex.Message);
        return false;
      }
    } // end of perform_validation
  } // end of class MyXMLSchemaValidator
} // end of namespace libXMLParser
