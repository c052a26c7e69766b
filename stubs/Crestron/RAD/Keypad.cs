// Stand-in for the Crestron RAD security-system keypad types (emulated keypad, LEDs, function buttons,
// labels): written from the driver's calls, with only the members it uses.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.SecuritySystem;

namespace Crestron.RAD.Common.Enums
{
    public enum ArrowDirections
    {
        Up,
        Down,
        Left,
        Right
    }

    public enum CommandAction
    {
        Press,
        Release,
        PressAndRelease
    }

    public enum SecuritySystemKeypadLedColors
    {
        Green,
        Amber
    }

    public enum SecuritySystemKeypadFunctionType
    {
        ButtonMomentary
    }

    public enum SecuritySystemKeypadFunctionButtonIcon
    {
        Stop,
        Play,
        Forward
    }

    /// <summary>
    /// Unknown is the default, which the keypad reads as "no LED change".
    /// </summary>
    public enum SecuritySystemKeypadIndicatorStateType
    {
        Unknown,
        On,
        Off
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    public interface ISecuritySystemKeypadLed
    {
        int Index { get; }
        string Label { get; }
        SecuritySystemKeypadIndicatorState State { get; }
    }

    /// <summary>
    /// The keypad the host shows and presses.
    /// </summary>
    public interface IEmulatedSecuritySystemKeypad
    {
        event EventHandler<SecuritySystemKeypadTextChangedEventArgs> SecuritysystemKeypadTextChanged;

        bool SupportsKeypadNumber { get; }
        bool SupportsPound { get; }
        bool SupportsAsterisk { get; }
        bool SupportsPeriod { get; }
        bool SupportsDash { get; }
        bool SupportsKeypadBackSpace { get; }
        bool SupportsArrowKeys { get; }
        bool SupportsSelect { get; }
        bool SupportsEnter { get; }
        bool SupportsClear { get; }
        bool SupportsExit { get; }
        bool SupportsHome { get; }
        bool SupportsMenu { get; }
        bool SupportsFunctionButtons { get; }
        bool SupportsLeds { get; }
        bool SupportsTextualDisplay { get; }

        KeypadLabels[] NumericKeypadLabels { get; }
        KeypadLabels DashLabels { get; }
        KeypadLabels PeriodLabels { get; }
        KeypadLabels AsteriskLabels { get; }
        KeypadLabels PoundLabels { get; }
        List<ArrowDirections> ArrowKeysSupported { get; }
        SecuritySystemKeypadFunctionButton[] FunctionButtons { get; }
        SecuritySystemKeypadLed[] Leds { get; }
        string StatusText { get; }

        void KeypadNumber(uint number);
        void KeypadBackSpace();
        void Pound();
        void Asterisk();
        void Period();
        void Dash();
        void ArrowKey(ArrowDirections direction, CommandAction action);
        void Select();
        void Enter();
        void Clear();
        void Exit();
        void Home();
        void Menu();
        void TriggerFunctionButton(int buttonNumber);
    }
}

namespace Crestron.RAD.DeviceTypes.SecuritySystem
{
    public class KeypadLabels
    {
        public string PrimaryLabel { get; set; }
        public string SecondaryLabel { get; set; }
    }

    public class SecuritySystemKeypadIndicatorState
    {
        public int Index { get; set; }
        public SecuritySystemKeypadIndicatorStateType State { get; set; }
    }

    public class SecuritySystemKeypadLed : ISecuritySystemKeypadLed
    {
        public int Index { get; private set; }
        public string Label { get; set; }
        public SecuritySystemKeypadLedColors Color { get; set; }
        public SecuritySystemKeypadIndicatorState State { get; set; }

        public SecuritySystemKeypadLed(int index)
        {
            Index = index;
        }
    }

    public class SecuritySystemKeypadFunctionButton
    {
        public int Index { get; private set; }
        public SecuritySystemKeypadFunctionType FunctionType { get; set; }
        public SecuritySystemKeypadFunctionButtonIcon Icon { get; set; }
        public KeypadLabels Label { get; set; }

        public SecuritySystemKeypadFunctionButton(int index)
        {
            Index = index;
        }
    }

    public class SecuritySystemKeypadTextChangedEventArgs : EventArgs
    {
        public string KeypadText { get; set; }
    }
}
