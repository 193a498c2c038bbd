/*
 * Static registry of tech definitions. Subclass OnInit methods fill techs at load time. Get builds
 * the isAvailable subset into availableTechs once and returns the full list. Export writes
 * availableTechs as indented JSON.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class Techs
{
    public static List<TechInfo> techs = new List<TechInfo> { };
    public static List<TechInfo> availableTechs;

    public static  List<TechInfo> Get()
    {
        // The filter runs only on the first call. Techs added later, or isAvailable changes, are
        // not reflected in availableTechs.
        if (availableTechs == null)
        {
            availableTechs = techs.FindAll(_techInfo => _techInfo.isAvailable);
        }

        return techs;
    }

    public static void Export(string filename = "")
    {
        // TypeNameHandling.Auto records subclass type names, so entries such as
        // SteamEngineTechInfo keep their extra fields in the JSON.
        JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        // If Get has not run yet, availableTechs is null and the exported techs value is null.
        string jsonData = JsonConvert.SerializeObject(new TechsOverrideInfo { techs = availableTechs}, Formatting.Indented, settings);

        using (StreamWriter writer = File.CreateText(filename))
        {
            writer.Write(jsonData);
            writer.Close();
        }
    }
}
