/*
 * Validates the XML document at the first argument against the schema at the second. If validation
 * cannot run, it prints the recorded errors and returns 1; otherwise it prints each schema
 * violation, or a notice when there are none, and returns 0.
 */
using System;
using System.Collections.Generic;
using libXMLParser;

namespace example
{
  public class Program
  {
    public static int Main(string[] aArgs)
    {
      List<string> validation_msgs;
      MyXMLSchemaValidator validator = new MyXMLSchemaValidator(aArgs[0], aArgs[1]);

      // A false result means validation could not run; schema violations come back through
      // validation_msgs instead.
      if (!validator.perform_validation(out validation_msgs))
      {
        foreach (string msg in validator.get_err_msgs())
          Console.WriteLine(msg);
        return 1;
      }
      foreach (string msg in validation_msgs)
        Console.WriteLine(msg);
      if (validation_msgs.Count == 0)
        Console.WriteLine("The document is valid.");
      return 0;
    } // end of Main
  } // end of class Program
} // end of namespace example
