/*
 * Flattens a dictionary of character data, which may hold nested JSON objects, into dotted keys in
 * a shared stats map, and writes each new or changed value to disk under a root folder.
 * ProcessData sets that folder and passes each top-level entry to ProcessElement. ProcessElement
 * recurses into JSON objects. For a leaf whose key starts with an initiative, attack, save, skill,
 * ability or proficiency prefix, it rebuilds the whole "<name>.dsm" dice-set file from everything
 * stored for that name; any other leaf goes to a file named by its key. DataPath resolves every
 * output path and rejects any path that resolves outside the root folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenraTec
{
    public class DiceSelectionLinkData : ILinkData
    {
        /// <summary>
        /// Persists across calls, so values for several names accumulate here. Keys look like
        /// "Name.path.to.value" and values are the raw input objects.
        /// </summary>
        private Dictionary<String, Object> stats = new Dictionary<string, object>();

        /// <summary>
        /// Joined to file names by plain concatenation, so it needs a trailing separator for files
        /// to land inside the folder. It stays empty until ProcessData runs.
        /// </summary>
        private String dataFolder = "";

        /// <summary>
        /// The data must contain a "Name" entry, whose value prefixes every key. That entry is
        /// itself processed too, giving a key such as "Bob.Name".
        /// </summary>
        public void ProcessData(Dictionary<String, dynamic> data, String rootDataFolder)
        {
            dataFolder = rootDataFolder;

            foreach(KeyValuePair<String,Object> element in data)
            {
                ProcessElement(data["Name"], element);
            }
        }

        private String DataPath(String fileName)
        {
            // Appending "_" makes a folder given with a trailing separator resolve to itself:
            // "C:\data\" becomes "C:\data\_", whose directory is "C:\data".
            String baseDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(dataFolder + "_"));
            String prefix = baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + System.IO.Path.DirectorySeparatorChar;
            String path = System.IO.Path.GetFullPath(dataFolder + fileName);
            // The check runs on fully resolved paths and ignores case. "Bob.HP" resolves to
            // "C:\data\Bob.HP" and passes, while a name whose "..\" segments resolve above the
            // folder fails and yields null, which callers treat as "don't write".
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine(fileName + " : Outside data folder");
                return null;
            }
            return path;
        }

        /// <summary>
        /// root carries the dotted path of enclosing JSON objects, so nested leaves get full keys:
        /// Attacks → Sword → damage → amount becomes "Bob.Attacks.Sword.damage.amount".
        /// </summary>
        public void ProcessElement(String name, KeyValuePair<String, dynamic> element, string root="")
        {
            // Item is a Json Object with an array of data
            if (element.Value?.GetType().ToString().EndsWith("JObject") == true)
            {
                // Round-tripping through ToString and DeserializeObject gives a dictionary whose
                // nested objects are again JObjects, so the recursion reaches any depth.
                foreach (KeyValuePair<String, Object> innerElement in 
                    JsonConvert.DeserializeObject<Dictionary<String, Object>>(element.Value.ToString()))
                {
                    ProcessElement(name, innerElement, root == "" ? element.Key : root + "." + element.Key);
                }
            }
            else if ((element.Value?.ToString() ?? "") != "")
            {                
                // Reached only for values whose text is non-empty; null and empty values never
                // touch stats or files.
                String key = name + "." + (root == "" ? element.Key : root + "." + element.Key);

                bool insert = true;
                // Values are compared as text. An unchanged value sets insert to false and nothing
                // is rewritten, while a changed value is removed and re-added so it passes through
                // the write logic below.
                if (stats.ContainsKey(key))
                {
                    if(stats[key].ToString()==element.Value.ToString())
                    {
                        // Prevent duplicate key values
                        insert = false;
                    }
                    else
                    {
                        // Replace existing
                        Console.WriteLine(key + " : Changed To " + element.Value.ToString());
                        stats.Remove(key);
                    }
                } 
                else
                {
                    Console.WriteLine(key + " : New With " + element.Value.ToString());
                }

                if (insert)
                {
                    // Item is a value
                    stats.Add(key, element.Value);

                    // Diceset generation
                    if (!key.StartsWith(name + ".Saves.") &&
                        !key.StartsWith(name + ".Init") &&
                        !key.StartsWith(name + ".Attacks.") &&
                        !key.StartsWith(name + ".Skills.") &&
                        !key.StartsWith(name + ".Abilities.") &&
                        !key.StartsWith(name + ".Prof"))
                    {
                        // Data storage
                        String path = DataPath(key);
                        if (path != null)
                        {
                            System.IO.File.WriteAllText(path, element.Value.ToString());
                        }
                    }
                    else
                    {
                        // Each new or changed dice-related stat rebuilds this name's whole dsm
                        // file from stats, including values stored by earlier calls. If the path
                        // is rejected, the method returns with stats already updated.
                        String dsm = DataPath(name + ".dsm");
                        if (dsm == null)
                        {
                            return;
                        }

                        // Truncates the file so the appends below start from empty. The sections
                        // follow a fixed order: initiative, attacks, saves, skills, abilities,
                        // proficiency, then a closing Custom line.
                        System.IO.File.WriteAllText(dsm, "");

                        // Add inititative
                        foreach (KeyValuePair<String, Object> elem in stats)
                        {
                            if (elem.Key.StartsWith(name + ".Init"))
                            {
                                // The value is appended straight after "1D20", so "+2" gives
                                // "Initiative [1D20+2]". The ".Init" prefix matches any key that
                                // starts that way.
                                System.IO.File.AppendAllText(dsm, "Initiative [1D20"+elem.Value.ToString()+"]\r\n");
                            }
                        }

                        // Add Attacks
                        foreach (KeyValuePair<String, Object> elem in stats)
                        {
                            if (elem.Key.StartsWith(name + ".Attacks.") && elem.Key.Contains("damage.amount"))
                            {
                                // For "Bob.Attacks.Sword.damage.amount" the attack key is
                                // "Bob.Attacks.Sword" and the label is "Sword". With type
                                // "slashing", amount "1D8" and no stored "Bob.Attacks.Sword"
                                // value, the line is "Sword [1D20/slashing:1D8]".
                                String attack = elem.Key.Replace(".damage.amount","");
                                System.IO.File.AppendAllText(dsm,
                                    attack.Substring(attack.LastIndexOf(".")+1) + 
                                    " [1D20"+(stats.ContainsKey(attack) ? stats[attack].ToString() : "")+"/"+(stats.ContainsKey(attack+".damage.type") ? stats[attack+".damage.type"].ToString() : "") + ":" + stats[attack+".damage.amount"]?.ToString() + "]\r\n");
                            }
                        }

                        // Add Saves
                        foreach (KeyValuePair<String, Object> elem in stats)
                        {
                            // "Bob.Saves.Dex" holding "+3" becomes "Dex Save [1D20+3]".
                            if (elem.Key.StartsWith(name + ".Saves."))
                            {
                                System.IO.File.AppendAllText(dsm, 
                                    elem.Key.Substring(elem.Key.LastIndexOf(".")+1) + 
                                    " Save [1D20"+elem.Value.ToString()+"]\r\n");
                            }
                        }

                        // Add Skills
                        foreach (KeyValuePair<String, Object> elem in stats)
                        {
                            // The label is the last dotted segment of the key, with the value
                            // appended after "1D20".
                            if (elem.Key.StartsWith(name + ".Skills."))
                            {
                                System.IO.File.AppendAllText(dsm, 
                                    elem.Key.Substring(elem.Key.LastIndexOf(".")+1) + 
                                    " [1D20"+elem.Value.ToString()+"]\r\n");
                            }
                        }

                        // Add Abilities
                        foreach (KeyValuePair<String, Object> elem in stats)
                        {
                            if (elem.Key.StartsWith(name + ".Abilities."))
                            {
                                System.IO.File.AppendAllText(dsm, 
                                    elem.Key.Substring(elem.Key.LastIndexOf(".")+1) + 
                                    " [1D20"+elem.Value.ToString()+"]\r\n");
                            }
                        }

                        // Add Proficiency
                        foreach (KeyValuePair<String, Object> elem in stats)
                        {
                            // Every key starting with ".Prof" adds its own Proficiency line.
                            if (elem.Key.StartsWith(name + ".Prof"))
                            {
                                System.IO.File.AppendAllText(dsm, 
                                    "Proficiency [1D20"+elem.Value.ToString()+"]\r\n");
                            }
                        }

                        // Add Custom
                        System.IO.File.AppendAllText(dsm, 
                                    "Custom [?]\r\n");
                    }
                }
            }
        }
    }
}
