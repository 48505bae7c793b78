/*
 * Shows an example save file beside its conversion to the current save version in four text
 * fields. Start builds a converter for the current version and immediately runs ReadFile, which
 * parses the asset and hands it to PresentConversion. The play-mode button reruns the same path
 * with the converter that Start created.
 */
using UnityEngine;
using NaughtyAttributes;
using Newtonsoft.Json.Linq;
using TMPro;

public class SaveConversionTesting : MonoBehaviour
{
    [SerializeField]
    private TextAsset exampleSaveFile;
    [SerializeField]
    private TextMeshProUGUI sourceSaveFileTitle;
    [SerializeField]
    private TextMeshProUGUI sourceSaveFileText;
    [SerializeField]
    private TextMeshProUGUI convertedSaveFileTitle;
    [SerializeField]
    private TextMeshProUGUI convertedSaveFileText;

    NewSaveSystem.JsonSaveFileConverter converter;
    private void Start()
    {
        converter = NewSaveSystem.GameSaveSystem.CreateFileConverter(new NewSaveSystem.GameSaveSystem.PropertiesSet(), NewSaveSystem.GameSaveSystem.SaveVersion);
        ReadFile();
    }

    private void PresentConversion(JObject sourceSaveFile, int targetVersion)
    {
        // The source is shown before conversion runs, so its text still appears if ConvertSave
        // throws.
        sourceSaveFileTitle.text = $"Version: {converter.ExtractVersion(sourceSaveFile)}";
        sourceSaveFileText.text = sourceSaveFile.ToString();
        var convertedSaveFile = converter.ConvertSave(sourceSaveFile, targetVersion);
        convertedSaveFileTitle.text = $"Version: {converter.ExtractVersion(convertedSaveFile)}";
        convertedSaveFileText.text = convertedSaveFile.ToString();
    }


    /// <summary>
    /// Enabled only in play mode, since converter is assigned in Start.
    /// </summary>
    [Button(enabledMode: EButtonEnableMode.Playmode)]
    private void ReadFile()
    {
        var sourceFile = JObject.Parse(exampleSaveFile.text);
        PresentConversion(sourceFile, NewSaveSystem.GameSaveSystem.SaveVersion);
    }

}
