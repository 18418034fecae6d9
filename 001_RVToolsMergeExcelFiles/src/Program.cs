/*
 * Merges several xlsx workbooks into one from the command line. Main reads and checks the
 * arguments, confirms that every input file exists, checks the output path against the -overwrite
 * flag, and optionally puts a template in front of the input list. CopyInputToOutput then copies
 * the first file in that list whole to the output path. It appends every later file to that copy
 * sheet by sheet, using getColumn to match columns by their header text. Settings are held in
 * static fields that Main sets before CheckIfFileExists and CopyInputToOutput read them.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace RVToolsMergeExcelFiles
{
    class Program
    {
        /// <summary>
        /// Semicolon-separated list of input paths; when a template is given it is prepended, so it
        /// becomes the first entry.
        /// </summary>
        static string inputFiles = null;
        static string outputFile = null;
        static string templateFile = null;
        static bool verbose = false;
        static bool overwrite = false;
        /// <summary>
        /// Shared with CopyInputToOutput and cleared after the first list entry, so only that entry
        /// is copied as a whole file.
        /// </summary>
        static bool firstFile = true;

        static int Main(string[] args)
        {
            // -help, display usage
            try
            {
                // With no arguments args[0] throws IndexOutOfRangeException, so the catch below
                // shows usage and exits with -1 instead of crashing.
                if (args[0] == "-help" || args[0] == "/help" || args[0] == "/?")
                {
                    DisplayUsage();
                    return 0;
                }
            }
            catch
            {
                DisplayUsage();
                return -1;
            }


            // check parameters
            if (!CheckParameters(args))
            {
                DisplayUsage();
                return -1;
            }

            // optional boolean parameters
            if (GetParameter(args, "-verbose"))
            {
                verbose = true;
            }

            if (GetParameter(args, "-overwrite"))
            {
                overwrite = true;
            }

            // required parameters
            try
            {
                // The string overload throws when the key or its value is missing; it has already
                // printed the reason, so Main only returns -1.
                inputFiles = GetParameter(args, "-input", true);
            }
            catch
            {
                return -1;
            }

            // check if inputFiles exist
            foreach (string file in inputFiles.Split(';'))
            {
                // Every entry must exist before any output is written, so one bad path stops the
                // run with nothing changed.
                if (!CheckIfFileExists(file, "input", true))
                {
                    return -1;
                }
            }

            try
            {
                outputFile = GetParameter(args, "-output", true);
            }
            catch
            {
                return -1;
            }

            // if outputFile exists and overwrite = false then exit program
            if (!CheckIfFileExists(outputFile, "output", false))
            {
                return -1;
            }

            // optional parameters
            if (GetParameter(args, "-template"))
            {
                templateFile = GetParameter(args, "-template", false);
                if (!CheckIfFileExists(templateFile, "template", true))
                {
                    return -1;
                }
                // add templateFile to the inputFiles
                inputFiles = templateFile + ";" + inputFiles;
            }

            // copy inputfile(s) to output file
            if (!CopyInputToOutput())
            {
                return -1;
            }

            System.Console.WriteLine("Done.");

            return 0;
        }

        /// <summary>
        /// Only arguments starting with "-" are checked against the five known flags, so values
        /// pass through; a value that itself starts with "-" would be reported as an unknown
        /// parameter.
        /// </summary>
        static bool CheckParameters(string[] args)
        {
            bool pCheckOk = true;

            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // parameter that begins with - and is not recognized
                    if (args[i].StartsWith("-"))
                    {
                        if (args[i] != "-input" && args[i] != "-output" && args[i] != "-template" && args[i] != "-verbose" && args[i] != "-overwrite")
                        {
                            System.Console.WriteLine("Unknown parameter: " + args[i]);
                            pCheckOk = false;
                        }
                    }
                }
            }
            else
            {
                pCheckOk = false;
            }

            if (!pCheckOk)
            {
                System.Console.WriteLine("Exit program");
            }

            return pCheckOk;

        }

        /// <summary>
        /// Presence-only overload, used for the switches -verbose and -overwrite and to test
        /// whether -template was given.
        /// </summary>
        static bool GetParameter(string[] args, string arg)
        {
            bool found = false;
            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == arg)
                    {
                        found = true;
                        // we don't need the value after the key
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the argument right after the key. The loop does not stop at a match, so if a key
        /// is repeated the last occurrence decides; for "-output a.xlsx -output b.xlsx" the result
        /// is "b.xlsx".
        /// </summary>
        static string GetParameter(string[] args, string arg, bool required)
        {
            string value = null;

            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == arg)
                    {
                        try
                        {
                            // When the key is the last argument, the index is past the end; the
                            // exception is swallowed and value stays null unless an earlier
                            // occurrence set it.
                            value = args[i + 1];
                        }
                        catch
                        {
                            // do nothing, most likely this is an empty value or an end of args array
                            // we will process this later
                        }
                    }
                }
            }

            if (required && value == null)
            {
                System.Console.WriteLine("Parameter " + arg + " not found! Exit program");
                // Used as a signal: callers catch it and return -1 without any further message.
                throw new Exception();
            }

            return value;
        }

        static void DisplayUsage()
        {
            System.Console.WriteLine();
            System.Console.WriteLine("USAGE");
            System.Console.WriteLine("RVToolsMergeExcelFiles.exe -input file_a;file_b -output file_c [-template file_d] [-overwrite] [-verbose]");
            System.Console.WriteLine("-input\t\tfull path to input xlsx file(s)");
            System.Console.WriteLine("-output\t\tfull path to output xlsx file");
            System.Console.WriteLine("-template\tfull path to template xlsx file");
            System.Console.WriteLine("-overwrite\toverwrite output file if it exists");
            System.Console.WriteLine("-verbose\tdisplay informational messages");
            return;
        }

        /// <summary>
        /// mustexist true means the file is required (input, template); false means it is a target
        /// that may exist only when overwrite is set. The verbose flag and overwrite must be set
        /// before this is called.
        /// </summary>
        static bool CheckIfFileExists(string filename, string filetype, bool mustexist)
        {
            if (verbose) { System.Console.WriteLine("Check " + filetype + " " + filename); }

            try
            {
                // input file must already exist
                if (mustexist)
                {
                    if (File.Exists(filename))
                    {
                        if (verbose) { System.Console.WriteLine("Ok"); }
                        return true;
                    }
                    else
                    {
                        System.Console.WriteLine(filename + " Not found. Exit program!");
                        return false;
                    }
                } //if need to exist

                // but output file must not yet exist unless overwrite = true
                if (!mustexist)
                {
                    // file exists
                    if (File.Exists(filename))
                    {
                        // overwrite = false, exit
                        if (!overwrite)
                        {
                            System.Console.WriteLine("output file already exists. Exit program!");
                            return false;
                        }

                        // overwrite = true, proceed
                        else
                        {
                            if (verbose) { System.Console.WriteLine("Ok (overwrite = true)"); }
                            return true;
                        }
                    }

                    // file does not exists
                    else
                    {
                        if (verbose) { System.Console.WriteLine("Ok"); }
                        return true;
                    }
                }
            }
            catch
            {
            }

            // Reached only if File.Exists throws inside the try, which is treated as a failed
            // check.
            return false;
        }

        /// <summary>
        /// Runs through the list in order. The output is saved after each appended file, so the
        /// next file reopens it and appends below the rows just written.
        /// </summary>
        static bool CopyInputToOutput()
        {
            // for each input file
            foreach (string file in inputFiles.Split(';'))
            {
                // if this is the first file, then copy it to output file
                // since the other files must match its format.
                // such as sheet names (tabs), column names
                if (firstFile == true)
                {
                    firstFile = false;
                    try
                    {
                        if (verbose) { System.Console.WriteLine(file + " copied to " + outputFile); }
                        // Copy with overwrite true, which is allowed because CheckIfFileExists
                        // already refused an existing output unless -overwrite was set.
                        System.IO.File.Copy(file, outputFile, true);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Cannot copy first input file to output file. Exit program!");
                        System.Console.WriteLine(e.Message);
                        return false;
                    }
                }

                // copy input file to output file, row-by-row
                else
                {
                    XLWorkbook wbi = null;
                    XLWorkbook wbo = null;

                    try
                    {
                        // input & output workbooks
                        wbi = new XLWorkbook(file);
                        // The output is reopened for each input so appending builds on the
                        // previous save.
                        wbo = new XLWorkbook(outputFile);

                        // for each tab
                        foreach (IXLWorksheet sho in wbo.Worksheets)
                        {
                            if (verbose) { System.Console.WriteLine("Processing worksheet " + sho.Name + " from " + file); }

                            // calculate next row on output file
                            int r = sho.LastRowUsed().RowNumber() + 1;

                            // for each column
                            for (int col = 1; col <= sho.LastColumnUsed().ColumnNumber(); col++)
                            {
                                // The header is the first cell of the output column, normally row
                                // 1. Output sheets and columns with no match in the input get
                                // nothing, and input sheets absent from the output are ignored.
                                var cols = getColumn(wbi, sho.Name, sho.Column(col).FirstCell().Value.ToString());

                                if (cols != null)
                                {
                                    // Assigning a range pastes it downward from this cell. For
                                    // example, if the output's last used row is 10 and the input
                                    // column covers rows 2 to 6, the values land in rows 11 to 15.
                                    sho.Row(r).Cell(col).Value = cols;
                                }
                            }
                        }

                        // save output file
                        wbo.SaveAs(outputFile);
                        wbo.Dispose();
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Copy input to output file failed! Exit program!");
                        System.Console.WriteLine("Is this a valid xlsx file? " + file);
                        System.Console.WriteLine();
                        System.Console.WriteLine("Exception message");
                        System.Console.WriteLine(e.Message);
                        System.Console.WriteLine();
                        System.Console.WriteLine("Stack trace");
                        System.Console.WriteLine(e.StackTrace);
                        return false;
                    }


                } //copy file to output
            }

            return true;
        }

        /// <summary>
        /// Finds the sheet named sheetName by exact, case-sensitive comparison and returns the data
        /// below the header of the column whose first cell equals columnName, or null when either
        /// is missing.
        /// </summary>
        static IXLRange getColumn(IXLWorkbook wbi, string sheetName, string columnName)
        {
            IXLRange returnValue = null;

            foreach (var ws in wbi.Worksheets)
            {
                if (ws.Name == sheetName)
                {
                    // find column by name
                    int r = ws.LastRowUsed().RowNumber();

                    for (int col = 1; col <= ws.LastColumnUsed().ColumnNumber(); col++)
                    {
                        // The loop keeps going after a match, so if two columns share a header the
                        // rightmost one is returned.
                        if (ws.Column(col).FirstCell().Value.ToString() == columnName)
                        {
                            returnValue = ws.Range(2, col, r, col);
                        }
                    }
                }
            }

            return returnValue;
        }   //getColumn

    }
}
