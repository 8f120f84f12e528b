// The start: does the engine's part. Registers the scenes, loads the first one and runs frames from
// the user's input, one line at a time (see README.md for the format).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        EngineHost.LoadFirstScene("Connect");
        string line;
        // The loop ends when EngineHost.quit is set or input runs out, because ReadLine gives null
        // at the end of the stream.
        while (!EngineHost.quit && (line = Console.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    // Runs one line of input: a command, or the keys, buttons and axes held for one frame
    public static void Execute(string line)
    {
        // RemoveEmptyEntries drops the gaps left by repeated spaces. A blank line gives no words,
        // so command is empty and the default branch runs one frame with nothing held and no axes.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        string argument = words.Length > 1 ? words[1] : "";
        // Words after the second are joined again with single spaces, so "type InputCreate my
        // room" sets the text to "my room".
        string rest = words.Length > 2 ? string.Join(" ", words.Skip(2)) : "";
        switch (command)
        {
            case "wait":
                // These frames get null for keys and axes, not the lists a frame line builds. The
                // count is parsed on each pass, so "wait 0" runs no frame, and a missing or
                // non-numeric count throws FormatException.
                EngineHost.SetInput(null, null);
                for (int i = 0; i < int.Parse(argument); i++)
                {
                    EngineHost.Frame();
                }
                break;
            case "click":
                // Nothing happens if no object or Button has that name, or if the button is not
                // interactable.
                Button button = GameObject.Find(argument)?.GetComponent<Button>();
                if (button != null && button.interactable)
                {
                    button.onClick.Invoke();
                }
                break;
            case "type":
                GameObject.Find(argument).GetComponent<TMP_InputField>().text = rest;
                break;
            case "set":
                GameObject control = GameObject.Find(argument);
                // A Toggle takes bool.Parse text such as true or False. Any other control must
                // hold a Slider, and its value is read with the invariant culture so that 0.5
                // parses the same under every locale.
                if (control.GetComponent<Toggle>() is Toggle toggle)
                {
                    toggle.isOn = bool.Parse(rest);
                }
                else
                {
                    control.GetComponent<Slider>().value = float.Parse(rest, CultureInfo.InvariantCulture);
                }
                break;
            case "join":
                NetworkSide.Join(argument);
                break;
            case "leave":
                // PlayerList is sorted by actor number, so with duplicate nicknames the lowest
                // actor number leaves. A nickname that nobody has makes First throw.
                NetworkSide.Leave(PhotonNetwork.PlayerList.First(player => player.NickName == argument));
                break;
            case "anim":
                Transform localPlayer = (Transform)PhotonNetwork.LocalPlayer.TagObject;
                localPlayer.GetComponentInChildren<WeaponAnimationEvents>().OnAnimationEvent(argument);
                break;
            default:
                List<string> held = new List<string>();
                Dictionary<string, float> axes = new Dictionary<string, float>();
                foreach (string word in words)
                {
                    // A word with exactly one = sets an axis, with underscores turned into spaces.
                    // For example, "w Fire1 Mouse_X=2" holds w and Fire1 and sets axis "Mouse X"
                    // to 2 for one frame. A word with two = signs counts as held.
                    string[] setting = word.Split('=');
                    if (setting.Length == 2)
                    {
                        axes[setting[0].Replace('_', ' ')] = float.Parse(setting[1], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        held.Add(word);
                    }
                }
                EngineHost.SetInput(held, axes);
                EngineHost.Frame();
                break;
        }
    }
}
