// Stand-in for the Wwise sound engine the game ships (global namespace, as Wwise has it): banks are found by file
// name in the base paths and noted as loaded; nothing is decoded or played. Stopping a playing event is written to
// GameHost's record as "sound stop #<playing id>" (the ids Util.PlaySound hands out).
using System.Collections.Generic;
using System.IO;
using RoR2;

public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2,
    AK_FileNotFound = 66
}

public static class AkSoundEngine
{
    private static readonly List<string> basePaths = new List<string>();
    private static readonly Dictionary<string, uint> banks = new Dictionary<string, uint>();

    public static AKRESULT AddBasePath(string path)
    {
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            return AKRESULT.AK_Fail;
        }
        if (!basePaths.Contains(path))
        {
            basePaths.Add(path);
        }
        return AKRESULT.AK_Success;
    }

    public static AKRESULT LoadBank(string bankName, out uint bankID)
    {
        if (banks.TryGetValue(bankName, out bankID))
        {
            return AKRESULT.AK_Success;
        }
        foreach (string path in basePaths)
        {
            if (File.Exists(Path.Combine(path, bankName)))
            {
                bankID = (uint)banks.Count + 1;
                banks[bankName] = bankID;
                GameHost.Note("soundbank " + bankName);
                return AKRESULT.AK_Success;
            }
        }
        return AKRESULT.AK_FileNotFound;
    }

    public static void StopPlayingID(uint playingID)
    {
        if (playingID != 0)
        {
            GameHost.Note("sound stop #" + playingID);
        }
    }
}
