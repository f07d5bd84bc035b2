/*
 * xUnit tests for MyXMLSchemaValidator that write a schema and documents to temporary files and
 * pass their paths either to the constructor or to load_doc_and_schema. They check two separate
 * channels: validation_msgs carries schema violations from a successful run, while get_err_msgs
 * and get_last_err_msg report failures to load or run. Those failures pile up across calls until a
 * successful load clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using libXMLParser;
using Xunit;

namespace tests
{
  public class MyXMLSchemaValidatorTests : IDisposable
  {
    /// <summary>
    /// The schema requires a note root holding to as a string and then count as an int, in that
    /// order. cInvalidDoc breaks it twice, with a non-integer count and an unexpected extra child.
    /// </summary>
    private const string cSchema =
      "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='note'><xs:complexType><xs:sequence>" +
      "<xs:element name='to' type='xs:string'/><xs:element name='count' type='xs:int'/>" +
      "</xs:sequence></xs:complexType></xs:element></xs:schema>";
    private const string cValidDoc = "<?xml version='1.0'?><note><to>Ann</to><count>3</count></note>";
    private const string cInvalidDoc = "<note><to>Ann</to><count>three</count><extra/></note>";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temporary directory,
    /// which Dispose then deletes recursively.
    /// </summary>
    private string cDir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
      Directory.Delete(cDir, true);
    } // end of Dispose

    private string write_file(string aName, string aText)
    {
      string path = Path.Combine(cDir, aName);
      File.WriteAllText(path, aText);
      return path;
    } // end of write_file

    /// <summary>
    /// Asserts that validation itself ran, so the returned list holds only schema violations and
    /// never setup errors.
    /// </summary>
    private List<string> validate(MyXMLSchemaValidator aValidator)
    {
      List<string> validation_msgs;
      Assert.True(aValidator.perform_validation(out validation_msgs));
      return validation_msgs;
    } // end of validate

    [Fact]
    public void load_doc_and_schema_loads_a_document()
    {
      MyXMLSchemaValidator validator = new MyXMLSchemaValidator();
      // The default constructor loads nothing, so load_doc_and_schema supplies both paths
      // afterwards and leaves the error list empty when it succeeds.
      Assert.True(validator.load_doc_and_schema(write_file("a.xml", cInvalidDoc), write_file("a.xsd", cSchema)));
      Assert.Empty(validator.get_err_msgs());
      Assert.Equal(2, validate(validator).Count);
    } // end of load_doc_and_schema_loads_a_document

    [Fact]
    public void perform_validation_reports_schema_violations()
    {
      string schema = write_file("a.xsd", cSchema);
      Assert.Empty(validate(new MyXMLSchemaValidator(write_file("good.xml", cValidDoc), schema)));
      // The messages follow document order: the type error on count comes before the unexpected
      // extra element.
      Assert.Equal(new List<string> {
        "The 'count' element has an invalid value according to its data type.",
        "The element 'note' has invalid child element 'extra'." },
        validate(new MyXMLSchemaValidator(write_file("bad.xml", cInvalidDoc), schema)));
    } // end of perform_validation_reports_schema_violations

    [Fact]
    public void get_last_err_msg_gives_the_newest_error()
    {
      MyXMLSchemaValidator validator = new MyXMLSchemaValidator();
      // When no error has been recorded, get_last_err_msg returns a fixed placeholder text.
      Assert.Equal("No error message!", validator.get_last_err_msg());
      List<string> validation_msgs;
      // Validating with no loaded document fails and records two messages, the inner
      // adjust_document failure first and the perform_validation failure second, so the last one
      // is the outer message.
      Assert.False(validator.perform_validation(out validation_msgs));
      Assert.Equal(new List<string> {
        "MyXMLSchemaValidator.adjust_document failed: Document is null",
        "MyXMLSchemaValidator.perform_validation failed: adjust_document failed!" },
        validator.get_err_msgs());
      Assert.Equal("MyXMLSchemaValidator.perform_validation failed: adjust_document failed!", validator.get_last_err_msg());
    } // end of get_last_err_msg_gives_the_newest_error

    [Fact]
    public void load_doc_and_schema_fails_on_a_malformed_document()
    {
      MyXMLSchemaValidator validator = new MyXMLSchemaValidator();
      // An unclosed tag makes loading fail, and the error text starts with the method name.
      Assert.False(validator.load_doc_and_schema(write_file("a.xml", "<note><to>"), write_file("a.xsd", cSchema)));
      Assert.StartsWith("MyXMLSchemaValidator.load_doc_and_schema: ", validator.get_last_err_msg());
    } // end of load_doc_and_schema_fails_on_a_malformed_document

    [Fact]
    public void perform_validation_fails_on_a_missing_schema_and_errors_pile_up_until_the_next_load()
    {
      string doc = write_file("a.xml", cValidDoc);
      MyXMLSchemaValidator validator = new MyXMLSchemaValidator(doc, Path.Combine(cDir, "missing.xsd"));
      List<string> validation_msgs;
      // Each failed call adds another error instead of replacing the earlier one, so two calls
      // leave two entries until the reload below clears them.
      Assert.False(validator.perform_validation(out validation_msgs));
      Assert.False(validator.perform_validation(out validation_msgs));
      Assert.Equal(2, validator.get_err_msgs().Count);
      Assert.Contains("missing.xsd", validator.get_last_err_msg());
      Assert.True(validator.load_doc_and_schema(doc, write_file("a.xsd", cSchema)));
      Assert.Equal("No error message!", validator.get_last_err_msg());
    } // end of perform_validation_fails_on_a_missing_schema_and_errors_pile_up_until_the_next_load

    [Fact]
    public void perform_validation_twice_gives_the_same_messages()
    {
      MyXMLSchemaValidator validator = new MyXMLSchemaValidator(write_file("a.xml", cInvalidDoc), write_file("a.xsd", cSchema));
      List<string> first_msgs = validate(validator);
      Assert.Equal(2, first_msgs.Count);
      // Running validation again must give identical messages, so messages from the first run must
      // not carry over into the second.
      Assert.Equal(first_msgs, validate(validator));
    } // end of perform_validation_twice_gives_the_same_messages

    [Fact]
    public void perform_validation_finds_the_root_element_after_a_comment()
    {
      // The comment before the root must not be taken for the root, so only the invalid count
      // value is reported and no setup error is recorded.
      string doc = write_file("a.xml", "<?xml version='1.0'?><!-- a note --><note><to>Ann</to><count>x</count></note>");
      MyXMLSchemaValidator validator = new MyXMLSchemaValidator(doc, write_file("a.xsd", cSchema));
      Assert.Single(validate(validator));
      Assert.Empty(validator.get_err_msgs());
    } // end of perform_validation_finds_the_root_element_after_a_comment
  } // end of class MyXMLSchemaValidatorTests
} // end of namespace tests
