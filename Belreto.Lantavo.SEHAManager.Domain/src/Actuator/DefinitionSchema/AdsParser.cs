/*
 * Turns the text of an ADS definition file into an Ads object holding named value lists and blocks
 * of parameters. A parser is built only through one of the two Create factories, which trim every
 * line and strip NUL characters. Parse then walks those lines once as a small state machine:
 * BLOCK_INFORMATION LIST and BLOCK_INFORMATION Block headers open a section, END_BLOCK closes it,
 * and keyword lines in between fill in lists or the current block's parameters. After the walk
 * Parse checks ID uniqueness and drops SCMD entries, and the static helpers look up or flatten
 * data in a parsed Ads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema
{
    public class AdsParser
    {
        /// <summary>
        /// Reads the file as code page 1252 and stores each line trimmed, with NUL characters
        /// removed; a null or empty path throws ArgumentNullException and a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public static AdsParser Create(string fullFilePath)
        {
            if (string.IsNullOrEmpty(fullFilePath))
                throw new ArgumentNullException("filePath");

            if (!File.Exists(fullFilePath))
                throw new FileNotFoundException("ADS file not found");

            // Read ads file
            var adsParser = new AdsParser();
            // Attenzione: il file viene letto con codifica 1252 e non UTF8
            var lines = File.ReadAllLines(fullFilePath, Encoding.GetEncoding(1252));
            adsParser.FileLines = new string[lines.GetLength(0)];
            for (int i = 0; i < lines.GetLength(0); i++)
            {
                // Rimosso terminazione a fine riga \0 per le ADS che alcune ne hanno in molte no
                adsParser.FileLines[i] = lines[i].Trim().Replace("\0","");
            }
            adsParser.FilePath = fullFilePath;

            adsParser.FileLines.ToList().ForEach(line => {
                line = line.Trim();
            });

            return adsParser;
        }

        /// <summary>
        /// Builds a parser from lines already in memory, cleaning them the same way as the file
        /// overload; FilePath stays empty, and every element must be non-null since each one is
        /// trimmed.
        /// </summary>
        public static AdsParser Create(string[] fileLines)
        {
            if (fileLines == null)
                throw new ArgumentNullException("fileLines");

            var adsParser = new AdsParser();
            adsParser.FileLines = new string[fileLines.GetLength(0)];
            for (int i = 0; i < fileLines.GetLength(0); i++)
            {
                adsParser.FileLines[i] = fileLines[i].Trim().Replace("\0", "");
            }

            return adsParser;
        }

        string FilePath { get; set; }
        string[] FileLines { get; set; }

        /// <summary>
        /// Private, so instances come only from the Create factories; the defaults are an empty
        /// path and no lines.
        /// </summary>
        AdsParser()
        {
            this.FilePath = "";
            this.FileLines = new string[] { };
        }

        /// <summary>
        /// Returns a new Ads built from FileLines; any failure, including the parser's own
        /// AdsParserException, is rethrown as an AdsParserException whose message carries the row
        /// reached.
        /// </summary>
        public Ads Parse()
        {
            // One-based count of every line read, comment lines included, so error messages point
            // at the row in the file.
            int rowN = 0;
            try
            {
                var ads = new Ads();
                ads.Lists = new List<AdsList>();
                ads.Blocks = new List<AdsBlock>();

                // writingBlock1 marks an open LIST section and writingBlock2 an open Block
                // section; opening either requires both to be clear, so at most one is true at a
                // time.
                bool writingBlock1 = false;
                bool writingBlock2 = false;

                // The block that ID, HELP, NAME, parameter-type and # lines write into; it is set
                // by a Block header and cleared by that block's END_BLOCK.
                AdsBlock currentAdsBlock = null;

                foreach (string line in FileLines)
                {
                    rowN += 1;

                    // Lines starting with // are comments and are skipped; lines that match none
                    // of the keywords below are ignored as well.
                    if (!line.StartsWith("//"))
                    {
                        if (line.StartsWith("BLOCK_INFORMATION LIST"))
                        {
                            if (writingBlock1 || writingBlock2)
                                throw new AdsParserException(string.Format("Can't start new BLOCK_INFORMATION LIST because previous BLOCK_INFORMATION was not closed (row {0})", rowN));
                            writingBlock1 = true;
                        }
                        else if (line.StartsWith("BLOCK_INFORMATION Block"))
                        {
                            if (writingBlock2 || writingBlock1)
                                throw new AdsParserException(string.Format("Can't start new BLOCK_INFORMATION Block because previous BLOCK_INFORMATION was not closed (row {0})", rowN));
                            writingBlock2 = true;

                            // The header must carry at least two quoted strings, the first taken
                            // as the block name and the second as the tab; with fewer, the
                            // indexing throws and the catch reports the row.
                            Regex rg = new Regex("\"(.*?)\"", RegexOptions.Compiled);
                            var rgCollection = rg.Matches(line);

                            string block = rgCollection[0].Value.Trim('"');
                            string tab = rgCollection[1].Value.Trim('"');

                            // A header that repeats an existing block and tab pair reuses that
                            // AdsBlock, so its parameters are appended to the earlier ones instead
                            // of forming a second block.
                            var b = ads.Blocks.Where(c => c.Block == block && c.Tab == tab).FirstOrDefault();
                            if (b == null)
                            {
                                currentAdsBlock = new AdsBlock();
                                ads.Blocks.Add(currentAdsBlock);
                                currentAdsBlock.Block = block;
                                currentAdsBlock.Tab = tab;
                            }
                            else
                                currentAdsBlock = b;
                        }
                        else if (line.StartsWith("END_BLOCK"))
                        {
                            // END_BLOCK closes whichever section is open; with no section open the
                            // line has no effect.
                            if (writingBlock1)
                            {
                                writingBlock1 = false;
                            }
                            else if (writingBlock2)
                            {
                                writingBlock2 = false;
                                currentAdsBlock = null;
                            }
                        }
                        else if (line.StartsWith("LIST_"))
                        {
                            if (!writingBlock1)
                                throw new AdsParserException(string.Format("LIST_ must be use only in a BLOCK_INFORMATION LIST (row {0})", rowN));
                            if (writingBlock2)
                                throw new AdsParserException(string.Format("LIST_ must not be use in a BLOCK_INFORMATION Block (row {0})", rowN));

                            var list = new AdsList();
                            // The list name is the first space-separated token, for example
                            // LIST_X; every quoted string on the line becomes one value, in order,
                            // with its quotes and surrounding spaces removed.
                            list.Name = line.Split(' ')[0];

                            Regex rg = new Regex("\"(.*?)\"", RegexOptions.Compiled);
                            var rgCollection = rg.Matches(line);

                            list.Values = new string[rgCollection.Count];
                            int i = 0;
                            foreach (Match m in rgCollection)
                            {
                                list.Values[i] = m.Value.Trim('"').Trim();
                                i += 1;
                            }

                            ads.Lists.Add(list);
                        }
                        else if (line.StartsWith("ID"))
                        {
                            if (!writingBlock2)
                                throw new AdsParserException(string.Format("ID must be use only in a BLOCK_INFORMATION Block (row {0})", rowN));
                            if (writingBlock1)
                                throw new AdsParserException(string.Format("ID must not be use in a BLOCK_INFORMATION List (row {0})", rowN));

                            // Each ID line appends a new AdsBlockParam to the current block by
                            // growing Params by one; the HELP, NAME, parameter-type and # lines
                            // that follow write into this last entry, so they must come after
                            // their ID line.
                            var @params = currentAdsBlock.Params;
                            Array.Resize(ref @params, currentAdsBlock.Params.GetLength(0) + 1);
                            currentAdsBlock.Params = @params;
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1] = new AdsBlockParam();

                            short id;
                            // Takes the text after the three characters of 'ID ' and requires it
                            // to parse as a 16-bit signed integer, so a value outside -32768 to
                            // 32767 is rejected.
                            if (!Int16.TryParse(line.Substring(3, line.Length - 3).Trim(), out id))
                                throw new AdsParserException(string.Format("ID must be a number (row {0})", rowN));

                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].ID = id;
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].AdsBlock = currentAdsBlock;

                        }
                        else if (line.StartsWith("HELP"))
                        {
                            if (!writingBlock2)
                                throw new AdsParserException(string.Format("HELP must be use only in a BLOCK_INFORMATION Block (row {0})", rowN));
                            if (writingBlock1)
                                throw new AdsParserException(string.Format("HELP must not be use in a BLOCK_INFORMATION List (row {0})", rowN));

                            // Skips the five characters of 'HELP ' and keeps the rest, trimmed, as
                            // the help text of the last parameter.
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Help = line.Substring(5, line.Length - 5).Trim();
                        }
                        else if (line.StartsWith("NAME"))
                        {
                            if (!writingBlock2)
                                throw new AdsParserException(string.Format("NAME must be use only in a BLOCK_INFORMATION Block (row {0})", rowN));
                            if (writingBlock1)
                                throw new AdsParserException(string.Format("NAME must not be use in a BLOCK_INFORMATION List (row {0})", rowN));

                            // Same five-character offset, matching 'NAME ', for the parameter's
                            // name.
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Name = line.Substring(5, line.Length - 5).Trim();
                        }
                        else if (line.StartsWith("PARAM") || line.StartsWith("CMD") || line.StartsWith("TABLE") || line.StartsWith("DISPLAY") || line.StartsWith("GRAPH") || line.StartsWith("PUSHBUTTON") || line.StartsWith("SELECTOR") || line.StartsWith("SCMD"))
                        {
                            AdsBlockParamType a;
                            // The first token must exactly name an AdsBlockParamType member; a
                            // line such as PARAMS passes the StartsWith test above but fails here
                            // and throws.
                            if (!Enum.TryParse<AdsBlockParamType>(line.Split(' ')[0], out a))
                            {
                                throw new AdsParserException(string.Format("Block paramter invalid; specify PARAM, CMD, TABLE, DISPLAY, GRAPH, PUSHBUTTON or SELECTOR. (row {0})", rowN));
                            }

                            if (!writingBlock2)
                                throw new AdsParserException(string.Format("{0} must be use only in a BLOCK_INFORMATION Block (row {1})", a.ToString(), rowN));
                            if (writingBlock1)
                                throw new AdsParserException(string.Format("{0} must not be use in a BLOCK_INFORMATION List (row {1})", a.ToString(), rowN));

                            // Cuts off the keyword by the length of the parsed type name and keeps
                            // the remaining fields.
                            var data = line.Substring(a.ToString().Length, line.Length - a.ToString().Length).Trim();

                            // Splits the fields on runs of spaces: each of the first eight groups
                            // takes text up to the next spaces and the unit takes everything left,
                            // so 'a b c d e f g h i j' gives ShortName 'a' and Unit 'i j'. With
                            // fewer than nine fields the match fails and every field below is set
                            // to an empty string.
                            Regex rg = new Regex("(?<shortName>(.*?) +)(?<flags>(.*?) +)(?<size>(.*?) +)(?<objectType>(.*?) +)(?<dataType>(.*?) +)(?<comNum>(.*?) +)(?<dispFor>(.*?) +)(?<pwd>(.*?) +)(?<unit>.+)", RegexOptions.Compiled);
                            var m = rg.Match(data);

                            // Each value is trimmed and then stripped of surrounding double
                            // quotes.
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].ShortName = m.Groups["shortName"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Flags = m.Groups["flags"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Size = m.Groups["size"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].ObjectType = m.Groups["objectType"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].DataType = m.Groups["dataType"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].ComponentsNumber = m.Groups["comNum"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].DisplayFormat = m.Groups["dispFor"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].PasswordLevel = m.Groups["pwd"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Unit = m.Groups["unit"].Value.Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].AdsBlockParamType = a;
                        }
                        else if (line.StartsWith("#"))
                        {
                            if (!writingBlock2)
                                throw new AdsParserException(string.Format("# must be use only in a BLOCK_INFORMATION Block (row {0})", rowN));
                            if (writingBlock1)
                                throw new AdsParserException(string.Format("# must not be use in a BLOCK_INFORMATION List (row {0})", rowN));

                            // Expects three #-prefixed values, each ending at a space, followed by
                            // the sub-index access text; '#0 #-5 #5 RW' gives Default 0, Min -5,
                            // Max 5 and SubIndexAccess RW, while a line that doesn't match leaves
                            // all four empty.
                            Regex rg = new Regex("(?<default>#(.*?) )(?<min>#(.*?) )(?<max>#(.*?) )(?<subIndexAcc>.+)", RegexOptions.Compiled);
                            var m = rg.Match(line);

                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Default = m.Groups["default"].Value.Trim('#').Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Min = m.Groups["min"].Value.Trim('#').Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].Max = m.Groups["max"].Value.Trim('#').Trim().Trim('\"');
                            currentAdsBlock.Params[currentAdsBlock.Params.GetLength(0) - 1].SubIndexAccess = m.Groups["subIndexAcc"].Value.Trim().Trim('\"');

                        }
                    }
                }

                // Check
                var ids = GetAllAdsBlockParam(ads);
                // Duplicates are checked across all blocks before SCMD entries are removed, so
                // SCMD IDs must be unique too; only the first duplicated ID is named in the error.
                var notUniqueID = ids.GroupBy(param => param.ID).ToList().Where(x => x.Count() > 1).ToList();
                if (notUniqueID.Count > 0)
                    throw new AdsParserException(string.Format("ID {0} must be unique", notUniqueID[0].Key));

                // The parsed Ads gets its own copy of the cleaned lines, so replacing an element
                // in either array does not affect the other.
                ads.FileLines = new string[this.FileLines.Count()];
                this.FileLines.CopyTo(ads.FileLines, 0);

                return ClearADSFromUnwantedObject(ads);
            }
            catch (Exception ex)
            {
                throw new AdsParserException(string.Format("Can't parse file, error in line {0}. {1}", rowN, ex.Message));
            }
        }

        /// <summary>
        /// Pulisco l'ADS da tutto quello che secondo noi non vale la pena incollarsi in memoria
        /// </summary>
        /// <param name="ads">Ads deserializzare</param>
        /// <returns></returns>
        public Ads ClearADSFromUnwantedObject(Ads ads)
        {
            //Per ora elimino solo le SCMD
            ads.Blocks.ForEach(b => {
                // Rebuilds each block's Params without its SCMD entries; the Ads passed in is
                // changed in place, and the same instance is returned.
                var @params = b.Params.ToList();
                @params.RemoveAll(param => param.AdsBlockParamType == AdsBlockParamType.SCMD);
                b.Params = @params.ToArray();
            });

            return ads;
        }

        public static AdsBlockParam GetAdsBlockParamFromAds(Ads ads, short id)
        {
            // Searches blocks in order and returns the first parameter with the given ID, or null
            // when no parameter has it.
            var param = ads.Blocks.SelectMany(
                block => block.Params,
                (block, param) => new { block, param }
                ).Where(a => a.param.ID == id).Select(a => a.param).FirstOrDefault();

            return param;
        }
        public static AdsList GetAdsList(Ads ads, string listName)
        {
            // Exact, case-sensitive name match; returns null when no list has that name.
            return ads.Lists.Where(list => list.Name == listName).FirstOrDefault();
        }

        public static List<AdsBlockParam> GetAllAdsBlockParam(Ads ads)
        {
            // Flattens every block's Params into one new list, in block order and then parameter
            // order; Parse uses it for the ID uniqueness check.
            var allParams = new List<AdsBlockParam>();

            ads.Blocks.ForEach(block =>
            {
                block.Params.ToList().ForEach(param =>
                {
                    allParams.Add(param);
                });
            });

            return allParams;
        }
    }
}
