/*
 * Keeps two process-wide static registries: commands looked up by numeric ID, and commands looked
 * up by a text form of a keyboard shortcut. AddCommand and RemoveCommand maintain the ID map.
 * AddKeyGesture and RemoveKeyGesture maintain the shortcut map, and both build their key through
 * CompositeKeyForKeyGesture. GetCommandByCompositeKey only finds a command when its string was
 * built in that same format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TallaTor
{
    /// <summary>
    /// 注意这里虽然是LinsUICommand实例，但是相同的Command可能既将某个Command放到菜单中又将其放到工具条中，但是在菜单中会有一个反应
    /// 比如显示/隐藏文件等
    /// </summary>
    public static class TorsaVoCommandManager
    {
        /// <summary>
        /// Commands by CommandID. Each ID maps to exactly one command, and the most recent
        /// registration for an ID replaces any earlier one.
        /// </summary>
        private static Dictionary<long, TorsaVoCommand> m_lsCommands = new Dictionary<long, TorsaVoCommand>();

        private static Dictionary<string, TorsaVoCommand> m_lsKeyGestureCommands = new Dictionary<string, TorsaVoCommand>();

        internal static void AddCommand(TorsaVoCommand command)
        {
            //ID为-1的命令不登记
            if (command.CommandID == -1L)
            {
                return;
            }

            // The old entry is removed first so that Add does not throw on a duplicate ID; as a
            // result, the last command registered under an ID wins.
            if (m_lsCommands.TryGetValue(command.CommandID, out TorsaVoCommand outCommand))
            {
                m_lsCommands.Remove(command.CommandID);
            }
            m_lsCommands.Add(command.CommandID, command);
        }

        internal static void RemoveCommand(TorsaVoCommand command)
        {
            // Removal is by ID only, so it removes whichever command currently holds that ID, even
            // if it is a different instance.
            m_lsCommands.Remove(command.CommandID);
        }

        public static bool TryGetCommand(long lCommandID, out TorsaVoCommand command)
        {
            return m_lsCommands.TryGetValue(lCommandID, out command);
        }

        /// <summary>
        /// 添加一个快捷键对应的命令
        /// </summary>
        /// <param name="command"></param>
        /// <param name="inputKeyGesture"></param>
        internal static  void AddKeyGesture(TorsaVoCommand command,KeyGesture inputKeyGesture)
        {
            if (inputKeyGesture == null)
            {
                return;
            }

            //获取对应的字符串
            string csKey = CompositeKeyForKeyGesture(inputKeyGesture.Key, inputKeyGesture.Modifiers);

            // Dictionary.Add throws an ArgumentException if another command already holds the same
            // composite shortcut string.
            m_lsKeyGestureCommands.Add(csKey, command);
        }

        internal static string CompositeKeyForKeyGesture(Key inputKey, ModifierKeys modifierKey)
        {
            // Modifiers are appended in a fixed order (Alt, Ctrl, Shift, Windows), joined by "+",
            // with the key last. For example, Shift+Control with Key.S gives "Ctrl+Shift+S", and
            // Key.F5 with no modifiers gives "F5".
            string csKey = string.Empty;

            if ((modifierKey & ModifierKeys.Alt) != ModifierKeys.None)
            {
                //alt
                csKey += "Alt";

            }

            if ((modifierKey & ModifierKeys.Control) != ModifierKeys.None)
            {
                //Control
                if (csKey.Length == 0)
                {
                    csKey += "Ctrl";
                }
                else
                {
                    csKey += "+Ctrl";
                }
            }

            if ((modifierKey & ModifierKeys.Shift) != ModifierKeys.None)
            {
                //Shift
                if (csKey.Length == 0)
                {
                    csKey += "Shift";
                }
                else
                {
                    csKey += "+Shift";
                }
            }

            if ((modifierKey & ModifierKeys.Windows) != ModifierKeys.None)
            {
                //Windows
                if (csKey.Length == 0)
                {
                    csKey += "Windows";
                }
                else
                {
                    csKey += "+Windows";
                }
            }

            if (csKey.Length == 0)
            {
                csKey += inputKey.ToString();
            }
            else
            {
                csKey = csKey + "+" + inputKey.ToString();
            }

            return csKey;
        }

        internal static void RemoveKeyGesture(TorsaVoCommand command, KeyGesture inputKeyGesture)
        {
            if (inputKeyGesture == null)
            {
                return;
            }

            //获取对应的字符串
            string csKey = CompositeKeyForKeyGesture(inputKeyGesture.Key, inputKeyGesture.Modifiers);

            //如果存在
            if (m_lsKeyGestureCommands.Keys.Contains(csKey))
            {
                // The lookup uses only the shortcut string and ignores the command argument, so
                // whatever command is mapped to that shortcut is removed. If the shortcut is not
                // registered, nothing happens.
                m_lsKeyGestureCommands.Remove(csKey);
            }
        }

        internal static bool GetCommandByCompositeKey(string csKeyGesture, out TorsaVoCommand command)
        {
            // The string must match the CompositeKeyForKeyGesture format exactly, including
            // modifier order and casing; otherwise the lookup returns false and command is null.
            return m_lsKeyGestureCommands.TryGetValue(csKeyGesture, out command);
        }
    }
}
