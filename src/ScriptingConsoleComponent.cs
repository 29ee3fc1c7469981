/*
 * Runs an in-game script console. Enter sends the field's text to ScriptingManager, stores it in a
 * history list and closes the console. While the field has focus, the Up and Down arrows step
 * through that history. Left Control completes the last word against LuaInterface.MethodNames.
 * Toggle shows or hides the console and pauses physics while it is open.
 */
using UnityEngine;
using System.Collections.Generic;

using TMPro;
using UnityEngine.EventSystems;

public class ScriptingConsoleComponent : MonoBehaviour
{
    public TMP_InputField TextField;
    public GameObject ConsoleCore;

    List<string> m_SentCommands = new List<string>();
    /// <summary>
    /// A value of -1 means the user is not browsing the history; any other value is an index into
    /// m_SentCommands.
    /// </summary>
    int m_CommandIndex = -1;

    void Start()
    {
        ConsoleCore.SetActive(false);
    }

    public void PostField()
    {
        string text = GetText();
        // Text that is empty once zero-width spaces are removed is ignored and is not stored in
        // the history.
        if (text == "")
        {
            return;
        }

        m_SentCommands.Add(text);
        // Sending a command ends any history browsing.
        m_CommandIndex = -1;
        ScriptingManager.Get().CallScriptString(text);

        TextField.text = "";
        PhysicsManager.Get().SetPhysicsSimulationPaused(false);
    }

    string GetText()
    {
        // Zero-width space characters (U+200B) are removed before the text is compared or run.
        return TextField.text.Replace("\u200B", "");
    }

    public void Update()
    {
       // All key handling except Escape happens only while the input field has focus.
       if (EventSystem.current.currentSelectedGameObject == TextField.gameObject)
       {
            // Shift+Enter does not send the command.
            if (Input.GetKeyDown(KeyCode.Return) && !Input.GetKey(KeyCode.LeftShift))
            {
                PostField();

                Toggle();
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                if (m_CommandIndex == -1)
                {
                    // Browsing starts one past the newest entry, so the decrement below lands on
                    // the newest. For example, with 3 commands the first Up shows index 2.
                    m_CommandIndex = m_SentCommands.Count;
                }

                if (m_CommandIndex > 0)
                {
                    // The field is deselected while its text is replaced and then selected again.
                    EventSystem.current.SetSelectedGameObject(null);

                    --m_CommandIndex;

                    TextField.text = m_SentCommands[m_CommandIndex % m_SentCommands.Count];

                    EventSystem.current.SetSelectedGameObject(TextField.gameObject);
                }
            }

            if (Input.GetKeyDown(KeyCode.DownArrow) && m_CommandIndex != -1)
            {
                // Down moves towards newer commands. Past the newest, it leaves browsing and
                // clears the field.
                if (m_CommandIndex < m_SentCommands.Count - 1)
                {
                    EventSystem.current.SetSelectedGameObject(null);

                    ++m_CommandIndex;


                    TextField.text = m_SentCommands[m_CommandIndex % m_SentCommands.Count];

                    EventSystem.current.SetSelectedGameObject(TextField.gameObject);
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    m_CommandIndex = -1;
                    TextField.text = "";
                    EventSystem.current.SetSelectedGameObject(TextField.gameObject);
                }
            }

            if (Input.GetKeyDown(KeyCode.LeftControl))
            {
                var command = GetText();
                // Only the text after the last space is completed; everything before it is kept
                // unchanged.
                var lastSpaceCharacterIndex = command.LastIndexOf(' ');
                var commandToMatch = command;
                if (lastSpaceCharacterIndex >= 0)
                {
                    commandToMatch = command.Substring(lastSpaceCharacterIndex + 1);
                }
                if (commandToMatch != "")
                {
                    var foundMatches = new List<string>();
                    for (int i = 0; i < LuaInterface.MethodNames.Count; ++i)
                    {
                        if (LuaInterface.MethodNames[i].StartsWith(commandToMatch))
                        {
                            foundMatches.Add(LuaInterface.MethodNames[i]);
                        }
                    }

                    // A single match replaces the word with the full method name.
                    if (foundMatches.Count == 1)
                    {
                        string completedCommand = foundMatches[0];
                        if (lastSpaceCharacterIndex >= 0)
                        {
                            completedCommand = command.Substring(0, lastSpaceCharacterIndex + 1) + completedCommand;
                        }

                        TextField.text = completedCommand;
                        TextField.MoveToEndOfLine(false, false);
                    }
                    else if (foundMatches.Count >= 2)
                    {
                        // With two or more matches, the word becomes the longest prefix they all
                        // share, taken from the first match. For example, SetA and SetB give Set.
                        bool foundMostCharactersInCommonInAtLeastOneCommand = false;
                        for (int j = 0; j < foundMatches[0].Length; ++j)
                        {
                            bool allMatchesMatchOnThisCharacter = true;
                            for (int i = 1; i < foundMatches.Count; ++i)
                            {
                                allMatchesMatchOnThisCharacter = j < foundMatches[i].Length && foundMatches[i][j] == foundMatches[0][j];
                                if (!allMatchesMatchOnThisCharacter)
                                {
                                    break;
                                }
                            }

                            if (!allMatchesMatchOnThisCharacter)
                            {
                                string completedCommand = foundMatches[0].Substring(0, j);
                                if (lastSpaceCharacterIndex >= 0)
                                {
                                    completedCommand = command.Substring(0, lastSpaceCharacterIndex + 1) + completedCommand;
                                }

                                TextField.text = completedCommand;
                                TextField.MoveToEndOfLine(false, false);
                                foundMostCharactersInCommonInAtLeastOneCommand = true;
                                break;
                            }
                        }

                        // If no character differs within the first match, then the first match is
                        // itself the shared prefix and is used whole. For example, Spawn listed
                        // before SpawnAll gives Spawn.
                        if (!foundMostCharactersInCommonInAtLeastOneCommand)
                        {
                            string completedCommand = foundMatches[0];
                            if (lastSpaceCharacterIndex >= 0)
                            {
                                completedCommand = command.Substring(0, lastSpaceCharacterIndex + 1) + completedCommand;
                            }

                            TextField.text = completedCommand;
                            TextField.MoveToEndOfLine(false, false);
                        }
                    }
                }
                
               
            }
        }

        // Escape closes the console even when the field has lost focus.
        if (ConsoleCore.activeSelf && Input.GetKeyDown(KeyCode.Escape))
        {
            Toggle();
        }
    }

    private void Toggle()
    {
        ConsoleCore.SetActive(!ConsoleCore.activeSelf);
        if (ConsoleCore.activeSelf)
        {
            EventSystem.current.SetSelectedGameObject(TextField.gameObject);
        }

        // Physics is paused while the console is open and resumes when it closes.
        PhysicsManager.Get().SetPhysicsSimulationPaused(ConsoleCore.activeSelf);
    }
}
