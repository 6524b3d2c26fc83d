/*
 * Builds a controller system from an XML instruction file: BuildSystem loads the file, initialises
 * the RobotWare media from its path, picks signatures, derives a key, creates the system and then
 * fetches its options as an XML string. Optional edits are applied in document order by
 * ParseEdits, which rewrites that cached string through XPath helpers and records variables for
 * later expressions. All state lives in static fields shared by these methods, and none of them is
 * reset at the start of a build, so variables and flags carry over between calls in one process.
 * The result is 0 on success and 1 after any exception, which is logged.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SystemBuilder
{
    static class SystemCreator
    {
        /// <summary>
        /// Cached system options XML; every edit parses and rewrites this string, and it reaches
        /// the system only through SetSystemOptions.
        /// </summary>
        static string _systemOptionsXml;
        static RobotStudio.Services.RobApi.RobInstallInterop.IRobInstallMedia _robInstallMedia;
        static RobotStudio.Services.RobApi.RobInstallInterop.IRobInstallSystem _robInstallSystem;
        /// <summary>
        /// Set when an exception ends a Try block; the next Catch edit processed, at any nesting
        /// level, clears it and runs its children.
        /// </summary>
        static bool _runCatchStatement;
        /// <summary>
        /// True once an edit has rewritten _systemOptionsXml since the last WriteSystemOptions; it
        /// decides whether BuildSystem writes the options at the end.
        /// </summary>
        static bool _systemXmlUpdated;

        internal static Int32 BuildSystem(string fileName)
        {
            try
            {
                XDocument installXDoc = XDocument.Load(fileName);
                XElement rootElem = installXDoc.Root;
                _robInstallSystem = new RobotStudio.Services.RobApi.RobInstallInterop.RobInstallSystemClass();
                _robInstallMedia = new RobotStudio.Services.RobApi.RobInstallInterop.RobInstallMediaClass();

                string robotWarePath = rootElem.Element("RobotWarePath").Value;
                _robInstallMedia.InitMedia(robotWarePath);
                // Only the text true, in any letter case, selects paint; any other value,
                // including one with surrounding spaces, does not.
                bool usePaintKey = rootElem.Element("IsPaintSystem").Value.ToLowerInvariant() == "true";
                int driveSignature = 0, controlSignature = 0;
                // Argument order matters: GetLatestSignatures lists the drive parameter first, so
                // controlSignature receives the highest even signature and driveSignature the
                // highest odd one.
                GetLatestSignatures(usePaintKey, ref controlSignature, ref driveSignature);
                string key;
                // The key comes from driveSignature, the highest odd signature; a value above
                // 65535 makes Convert.ToUInt16 in GetVCKey throw OverflowException, which fails
                // the build.
                SystemCreator.GetVCKey(driveSignature, usePaintKey, out key);
                string systemPath = rootElem.Element("SystemPath").Value;
                _robInstallSystem.CreateSystem(systemPath, key, robotWarePath);
                // Must follow CreateSystem; all later edits work on this cached copy.
                _robInstallSystem.GetSystemOptions(out _systemOptionsXml);

                XElement edits = rootElem.Element("Edits");
                if (edits != null)
                {
                    ParseEdits(edits);
                }

                if (_systemXmlUpdated)
                {
                    // A failing final write fails the build, as any other failure does.
                    _robInstallSystem.SetSystemOptions(_systemOptionsXml);
                }

                return 0;
            }
            catch (Exception e)
            {
                // The input file is logged for diagnosis, and a failure to read it is swallowed so
                // the original exception is still logged.
                try
                {
                    ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogInfo(System.IO.File.ReadAllText(fileName));
                }
                catch { }
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(e);
                return 1;
            }
        }

        private static void ParseEdits(XElement editsElem)
        {
            // Edits run in document order, so a GetValue must come before the expressions that use
            // its variable. Unknown element names are ignored, and a missing attribute throws
            // NullReferenceException, which a surrounding Try absorbs or which otherwise fails the
            // build.
            foreach (XElement edit in editsElem.Elements())
            {
                string editName = edit.Name.LocalName;
                switch (editName)
                {
                    case "ChangeValue":
                        ChangeValue(ReplaceVariables(edit.Attribute("elementName").Value), edit.Attribute("value").Value);
                        break;
                    case "ResetValues":
                        ResetValues(ReplaceVariables(edit.Attribute("elementName").Value));
                        break;
                    case "GetValue":
                        string value = GetValue(ReplaceVariables(edit.Attribute("expr").Value));
                        // The result is stored under ##name##; for example varName="x" lets later
                        // expressions write ##x## in place of the value. A later GetValue with the
                        // same name overwrites it.
                        _variables["##" + edit.Attribute("varName").Value + "##"] = value;
                        break;
                    case "Try":
                        // Edits completed before the exception stay applied; only the remaining
                        // children of the Try are skipped.
                        try
                        {
                            ParseEdits(edit);
                        }
                        catch
                        {
                            _runCatchStatement = true;
                        }
                        break;
                    // A Catch with no pending failure is skipped, and its children are not run.
                    case "Catch":
                        if (_runCatchStatement)
                        {
                            _runCatchStatement = false;
                            ParseEdits(edit);
                        }
                        break;
                    case "AddDriveModule":
                        // UInt16.Parse throws for non-numeric text or values outside 0 to 65535.
                        ushort modNr = UInt16.Parse(edit.Attribute("moduleNo").Value);
                        _robInstallSystem.AddDriveModule(edit.Attribute("key").Value, modNr);
                        break;
                    case "AddAdditionalOption":
                        _robInstallSystem.AddAdditionalOption(edit.Attribute("key").Value, edit.Attribute("progPath").Value);
                        break;
                    case "WriteSystemOptions":
                        // Clearing the flag skips the final write in BuildSystem unless a later
                        // edit changes the options again.
                        _systemXmlUpdated = false;
                        _robInstallSystem.SetSystemOptions(_systemOptionsXml);
                        break;
                    case "ReadSystemOptions":                        
                        // Reloading discards any unwritten changes in the cache, while the update
                        // flag keeps its current value.
                        _robInstallSystem.GetSystemOptions(out _systemOptionsXml);
                        break;
                    default:
                        break;
                }
            }
        }

        private static Dictionary<string, string> _variables = new Dictionary<string, string>(); 
        /// <summary>
        /// Each key is replaced with a plain string replacement, one dictionary entry after
        /// another.
        /// </summary>
        private static string ReplaceVariables(string text)
        {
            foreach (var variable in _variables)
            {
                text = text.Replace(variable.Key, variable.Value);
            }
            return text;
        }

        private static void GetLatestSignatures(bool usePaintKey, ref int DriveModuleSignature, ref int ControlModuleSignature)
        {
            string summarySignature = String.Empty;
            UInt32 count = 0;
            // Media that implements IRobInstallMedia2 is queried with an owner derived from the
            // paint flag; otherwise the older call without that argument is used.
            if (_robInstallMedia is RobotStudio.Services.RobApi.RobInstallInterop.IRobInstallMedia2)
            {
                GetLatestSignatures2(usePaintKey, out summarySignature, out count);
            }
            else
            {
                _robInstallMedia.GetProgramSignatureNr(ref summarySignature, ref count);
            }

            //summarysignature is a string with comma separated signatures. e.g. "32453,21232,", this functions place the
            // the highest drive and control module signatures in drive and control output parameters
            // even signatures i driveModule, uneven control modules
            summarySignature += ",";
            // Example: "32453,21232" becomes "32453,21232,"; 32453 is odd and sets
            // ControlModuleSignature, 21232 is even and sets DriveModuleSignature, then IndexOf
            // finds no comma past the last one and the loop ends. Both outputs start from the
            // caller's values, 0 here, so a parity with no entries stays 0.
            int index = 0, prevIndex = 0;
            while (true)
            {
                index = summarySignature.IndexOf(',', prevIndex);
                if (index < 0)
                {
                    break;
                }
                // Convert.ToInt32 throws FormatException for text that is not an integer, such as
                // an empty entry.
                Int32 subSignature = Convert.ToInt32(summarySignature.Substring(prevIndex, index - prevIndex));
                Int32 modulo;
                Math.DivRem(subSignature, 2, out modulo);
                if (modulo == 0 && subSignature > DriveModuleSignature)
                {
                    DriveModuleSignature = subSignature;
                }
                else if (modulo != 0 && subSignature > ControlModuleSignature)
                {
                    ControlModuleSignature = subSignature;
                }
                prevIndex = index + 1;
            }
        }

        private static void GetLatestSignatures2(bool usePaint, out string signatures, out UInt32 count)
        {
            signatures = String.Empty;
            count = 0;
            RobotStudio.Services.RobApi.RobInstallInterop.IRobInstallMedia2 target = _robInstallMedia as RobotStudio.Services.RobApi.RobInstallInterop.IRobInstallMedia2;
            // Reached only if the media lacks IRobInstallMedia2; the path from BuildSystem tests
            // for that first.
            if (target == null)
            {
                throw new Exception("System not created");
            }
            // Paint systems use the shared owner and all others the standard owner, the same
            // choice GetVCKey makes.
            RobotStudio.Services.RobApi.RobInstallInterop.RobInstallOwner owner = usePaint ? RobotStudio.Services.RobApi.RobInstallInterop.RobInstallOwner.RobInstallOwnerShared : RobotStudio.Services.RobApi.RobInstallInterop.RobInstallOwner.RobInstallOwnerStandard;
            target.GetRWProgramSignatureNr2(RobotStudio.Services.RobApi.RobInstallInterop.RobInstallKeyType.RobInstallKeyTypeDevelop, owner, out signatures, out count);
        }

        private static void GetVCKey(int signature, bool usePaint, out string key)
        {
            RobotStudio.Services.RobApi.RobInstallInterop.RobInstallOwner owner = usePaint ? RobotStudio.Services.RobApi.RobInstallInterop.RobInstallOwner.RobInstallOwnerShared : RobotStudio.Services.RobApi.RobInstallInterop.RobInstallOwner.RobInstallOwnerStandard;
            _robInstallMedia.GetVCKey(Convert.ToUInt16(signature), owner, out key);
        }

        private static void ChangeValue(string elementName, string val)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(_systemOptionsXml);


            // The new Selected element has no namespace and holds only the given text, so
            // attributes or children of the old one are dropped.
            System.Xml.XmlNode node = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "Selected", "");
            node.InnerText = val;
            // An invalid XPath throws here.
            System.Xml.XmlNode elem = xmlDoc.SelectSingleNode(elementName);
            // SelectSingleNode returns null when nothing matches, and this line then throws
            // NullReferenceException.
            System.Xml.XmlNodeList nodes = elem.ChildNodes;
            System.Xml.XmlNode replaceNode = null;
            // If several children are named Selected, the last one is replaced; if none is, the
            // document is unchanged but still marked as updated.
            foreach (System.Xml.XmlNode innerNode in nodes)
            {
                if (innerNode.LocalName == "Selected")
                {
                    replaceNode = innerNode;
                }
            }
            if (replaceNode != null)
            {
                elem.ReplaceChild(node, replaceNode);
            }
            // Serialised back into the cache so later edits and the final write see the change.
            _systemOptionsXml = xmlDoc.InnerXml;
            _systemXmlUpdated = true;
        }


        private static void ResetValues(string elementName)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(_systemOptionsXml);

            // Every matched node and all its descendants are walked, and each element named
            // Selected gets the text 0; an XPath with no match changes nothing.
            ReplaceNodeRec(xmlDoc.SelectNodes(elementName));

            _systemOptionsXml = xmlDoc.InnerXml;
            _systemXmlUpdated = true;
        }

        private static void ReplaceNodeRec(System.Xml.XmlNodeList nodeList)
        {
            foreach (System.Xml.XmlNode node in nodeList)
            {
                if (node.LocalName == "Selected")
                {
                    // InnerXml replaces all content of the node, nested elements included, with
                    // the text 0.
                    node.InnerXml = "0";
                }
                if (node.HasChildNodes)
                {
                    ReplaceNodeRec(node.ChildNodes);
                }
            }
        }

        private static string GetValue(string expr)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(_systemOptionsXml); 
            // Only the first match is used, and its InnerText joins the text of all its
            // descendants.
            System.Xml.XmlNode elem = xmlDoc.SelectSingleNode(expr);
            if (elem != null)
            {
                return elem.InnerText;
            }
            else
            {
                // No match yields an empty string, which ReplaceVariables then substitutes like
                // any other value.
                return string.Empty;
            }
            
        }
    }
}
