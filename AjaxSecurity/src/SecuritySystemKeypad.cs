/*
 * Adapts an AjaxProtocol connection to the Crestron emulated security keypad interface. Keypad
 * commands (Enter, Clear, Exit, Home, Menu, keypad strings, arrow keys and function buttons) are
 * forwarded to the protocol once Initialize has attached one. The protocol's state, alarm and
 * night-mode events come back as LED changes, status text and a re-raised StateChange. Two LEDs
 * are kept: index 0 shows night mode and index 1 shows readiness. The _nightMode flag mirrors LED
 * 0 and decides which protocol button a night-mode toggle sends, and every status text change goes
 * out through SecuritysystemKeypadTextChanged.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.SecuritySystem;

namespace AjaxSecurity
{
	public class SecuritySystemKeypad : IEmulatedSecuritySystemKeypad
	{
		/// <summary>
		/// Null until Initialize runs; Initialized and the forwarding methods test this field, so
		/// commands sent before Initialize are dropped without a message.
		/// </summary>
		private AjaxProtocol _ajaxProtocol;
        /// <summary>
        /// Exists only while an arrow key is held: PressArrowKey creates it, and ReleaseArrowKey or
        /// Dispose stops it, disposes it and sets it back to null.
        /// </summary>
        protected CTimer ArrowKeyRampTimer;
        protected ArrowDirections ArrowKeyRampingDirection;
        protected bool ArrowKeyIsRamping;
		private string _statusText;
        private bool _initialized;
		/// <summary>
		/// True while LED 0 shows night mode on; only the two SetNightMode helpers change it,
		/// whether the change came from a button press or from the protocol's NightModeChange
		/// event.
		/// </summary>
		private bool _nightMode;
		/// <summary>
		/// Milliseconds between repeated arrow sends while a key is held, so a held key sends about
		/// two arrows a second.
		/// </summary>
		private readonly int _rampingTickRate = 500;

		public SecuritySystemKeypad()
		{
			// These LED indexes are fixed: the rest of the class writes Leds[0] for night mode and
			// Leds[1] for ready directly.
			Leds = new SecuritySystemKeypadLed[2];
			Leds[0] = new SecuritySystemKeypadLed(0) {  State = new SecuritySystemKeypadIndicatorState(), Label = "Night Mode", Color = SecuritySystemKeypadLedColors.Amber};
			Leds[1] = new SecuritySystemKeypadLed(1) { State = new SecuritySystemKeypadIndicatorState(), Label = "Ready", Color = SecuritySystemKeypadLedColors.Green };

			FunctionButtons = new SecuritySystemKeypadFunctionButton[5];
			 FunctionButtons[0] = new SecuritySystemKeypadFunctionButton(0)
			{
				FunctionType = SecuritySystemKeypadFunctionType.ButtonMomentary,
				Icon = SecuritySystemKeypadFunctionButtonIcon.Stop,
				Label = new KeypadLabels { PrimaryLabel = "Disarm ALL" }
			};
            FunctionButtons[1] = new SecuritySystemKeypadFunctionButton(1)
			{
				FunctionType = SecuritySystemKeypadFunctionType.ButtonMomentary,
				Icon = SecuritySystemKeypadFunctionButtonIcon.Play,
				Label = new KeypadLabels { PrimaryLabel = "Arm ALL" }
			};
			FunctionButtons[2] = new SecuritySystemKeypadFunctionButton(2)
			{
				FunctionType = SecuritySystemKeypadFunctionType.ButtonMomentary,
				Icon = SecuritySystemKeypadFunctionButtonIcon.Forward,
				Label = new KeypadLabels { PrimaryLabel = "Night Mode" }
			};

			FunctionButtons[3] = new SecuritySystemKeypadFunctionButton(3)
			{
				FunctionType = SecuritySystemKeypadFunctionType.ButtonMomentary,
				Icon = SecuritySystemKeypadFunctionButtonIcon.Forward,
				Label = new KeypadLabels { PrimaryLabel = "Night Mode Enable" }
			};

			FunctionButtons[4] = new SecuritySystemKeypadFunctionButton(4)
			{
				FunctionType = SecuritySystemKeypadFunctionType.ButtonMomentary,
				Icon = SecuritySystemKeypadFunctionButtonIcon.Forward,
				Label = new KeypadLabels { PrimaryLabel = "Night Mode Disable" }
			};
		}
		
		/// <summary>
		/// Derived from the protocol reference, so it becomes true at the assignment in Initialize
		/// and stays true after Dispose, which detaches the handlers but keeps the reference.
		/// </summary>
		private bool Initialized => _ajaxProtocol != null;

		public event StateChangeHandler StateChange;

		public void Initialize(AjaxProtocol protocol)
		{
			CrestronConsole.PrintLine("Init SELLEVAN Ajax Protocol in Keypad");
			// The Ready LED and status text are set before the protocol is attached, so the text
			// event fires even on the first call.
			SetReadyLedOnState();
			StatusText = "Ready";
			// Detaching from the previous protocol first keeps a repeated Initialize from leaving
			// handlers on two objects, or from doubling them on the same object.
			if (_ajaxProtocol != null)
			{
				_ajaxProtocol.StateChange -= AjaxProtocolOnStateChange;
				_ajaxProtocol.AlarmChange -= AjaxProtocolOnAlarmChange;
				_ajaxProtocol.NightModeChange -= AjaxProtocolOnNightModeChange;
			}

			_ajaxProtocol = protocol;
			_ajaxProtocol.StateChange += AjaxProtocolOnStateChange;
			_ajaxProtocol.AlarmChange += AjaxProtocolOnAlarmChange;
			_ajaxProtocol.NightModeChange += AjaxProtocolOnNightModeChange;
		}

		/// <summary>
		/// Keeps LED 0, _nightMode and the status text in step with the night mode the protocol
		/// reports, not only with the changes this keypad sent.
		/// </summary>
		private void AjaxProtocolOnNightModeChange(object changedobject)
		{
			var nightModeArgs = changedobject as NightModeEventArgs;
			if (nightModeArgs.State)
			{
				SetNightModeLedOnState();
			}
			else
			{
				SetNightModeLedOffState();
			}
		}

		/// <summary>
		/// Stops any running ramp timer and detaches the three protocol handlers.
		/// </summary>
		public void Dispose()
		{
			if (ArrowKeyRampTimer != null)
			{
				ArrowKeyRampTimer.Stop();
				ArrowKeyRampTimer.Dispose();
				ArrowKeyRampTimer = null;
			}
			if (_ajaxProtocol != null)
			{
				_ajaxProtocol.StateChange -= AjaxProtocolOnStateChange;
				_ajaxProtocol.AlarmChange -= AjaxProtocolOnAlarmChange;
				_ajaxProtocol.NightModeChange -= AjaxProtocolOnNightModeChange;
			}
		}

		public void KeypadBackSpace()
		{
		}

		public bool SupportsKeypadNumber => false;

		public bool SupportsPound => false;

		public bool SupportsAsterisk => false;

		public bool SupportsPeriod => false;

		public bool SupportsDash => false;

		public void KeypadNumber(uint number)
		{
		}

		public void SendKeypadString(string keys)
		{
			if (!Initialized)
			{
				return;
			}

			_ajaxProtocol.SendKeypadString(keys);
		}

		public bool SupportsKeypadBackSpace => false;

		/// <summary>
		/// Builds a new array on every read, and the index is the digit; for example, [1] has
		/// primary "1" and secondary "Arm".
		/// </summary>
		public KeypadLabels[] NumericKeypadLabels => new[]
		{
			new KeypadLabels
			{
				PrimaryLabel = "0",
				SecondaryLabel = ""
			},
			new KeypadLabels
			{
				PrimaryLabel = "1",
				SecondaryLabel = "Arm"
			},
			new KeypadLabels
			{
				PrimaryLabel = "2",
				SecondaryLabel = "Disarm"
			},
			new KeypadLabels
			{
				PrimaryLabel = "3",
				SecondaryLabel = "User Attribute"
			},
			new KeypadLabels
			{
				PrimaryLabel = "4",
				SecondaryLabel = ""
			},
			new KeypadLabels
			{
				PrimaryLabel = "5",
				SecondaryLabel = ""
			},
			new KeypadLabels
			{
				PrimaryLabel = "6",
				SecondaryLabel = ""
			},
			new KeypadLabels
			{
				PrimaryLabel = "7",
				SecondaryLabel = ""
			},
			new KeypadLabels
			{
				PrimaryLabel = "8",
				SecondaryLabel = ""
			},
			new KeypadLabels
			{
				PrimaryLabel = "9",
				SecondaryLabel = ""
			}
		};

		public KeypadLabels DashLabels => new KeypadLabels
		{
			PrimaryLabel = "-",
			SecondaryLabel = ""
		};

		public KeypadLabels PeriodLabels => new KeypadLabels
		{
			PrimaryLabel = ".",
			SecondaryLabel = ""
		};

		public KeypadLabels AsteriskLabels => new KeypadLabels
		{
			PrimaryLabel = "*",
			SecondaryLabel = ""
		};

		public KeypadLabels PoundLabels => new KeypadLabels
		{
			PrimaryLabel = "#",
			SecondaryLabel = ""
		};

		public bool SupportsArrowKeys => false;

		public List<ArrowDirections> ArrowKeysSupported => new List<ArrowDirections>
		{
			ArrowDirections.Up,
			ArrowDirections.Down,
			ArrowDirections.Right,
			ArrowDirections.Left
		};

		public bool SupportsSelect { get; }

		/// <summary>
		/// SupportsArrowKeys is false, so this overload only logs and returns; the Press, Release
		/// and PressAndRelease routing below is reached only if that property returns true.
		/// </summary>
		public void ArrowKey(ArrowDirections direction, CommandAction action)
		{
			if (!SupportsArrowKeys)
			{
				_ajaxProtocol.LogMessage("SecuritySystem : The command ArrowKey is not supported");
				return;
			}

			switch (action)
			{
				case CommandAction.Press:
					PressArrowKey(direction);
					break;

				case CommandAction.Release:
					ReleaseArrowKey();
					break;

				case CommandAction.PressAndRelease:
					ArrowKey(direction);
					break;
			}
		}

		public void ArrowKey(ArrowDirections direction)
		{
			if (!Initialized)
			{
				return;
			}

			_ajaxProtocol.SendKeypadArrowKeys(direction);
		}

		/// <summary>
		/// The CTimer gets a due time of 0 and a period of _rampingTickRate, so the first arrow
		/// goes out at once and then again every 500 ms. A second press while the timer runs keeps
		/// the same timer and only switches the direction.
		/// </summary>
		public void PressArrowKey(ArrowDirections direction)
		{
			if (ArrowKeyRampTimer == null)
			{
				ArrowKeyRampTimer = new CTimer(ArrowKeyTick, null, 0, _rampingTickRate);
            }
            ArrowKeyRampingDirection = direction;
            ArrowKeyIsRamping = true;
        }

		/// <summary>
		/// With no key held the timer is null and this returns at once.
		/// </summary>
		public void ReleaseArrowKey()
		{
			if (ArrowKeyRampTimer == null)
				return;

			ArrowKeyRampTimer.Stop();
			ArrowKeyRampTimer.Dispose();
			ArrowKeyRampTimer = null;
			ArrowKeyIsRamping = false;
		}

		protected void ArrowKeyTick(object obj)
		{
			if (ArrowKeyIsRamping)
			{
				ArrowKey(ArrowKeyRampingDirection);
			}
		}

		/// <summary>
		/// SupportsSelect has no setter and is never assigned, so it is false and this method only
		/// logs.
		/// </summary>
		public void Select()
		{
			if (!SupportsSelect)
			{
				_ajaxProtocol.LogMessage("SecuritySystem : The command Select is not supported");
			}
		}

		public bool SupportsEnter => true;

		/// <summary>
		/// Enter, Clear, Exit, Home and Menu follow the same pattern: the call is dropped before
		/// Initialize, and the method logs instead of sending when its Supports flag is false. All
		/// five flags are true, so after Initialize every one of these calls reaches the protocol.
		/// </summary>
		public void Enter()
		{
			if (!Initialized)
			{
				return;
			}

			if (!SupportsEnter)
			{
				_ajaxProtocol.LogMessage("SecuritySystem : The command Enter is not supported");
				return;
			}

			_ajaxProtocol.SendKeypadEnter();
		}

		public void Pound()
		{
		}

		public void Asterisk()
		{
		}

		public void Period()
		{
		}

		public void Dash()
		{
		}

		public bool SupportsClear => true;

		public void Clear()
		{
			if (!Initialized)
			{
				return;
			}

			if (!SupportsClear)
			{
				_ajaxProtocol.LogMessage("SecuritySystem : The command Clear is not supported");
				return;
			}

			_ajaxProtocol.SendKeypadClear();
		}

		public bool SupportsExit => true;

		public void Exit()
		{
			if (!Initialized)
			{
				return;
			}

			if (!SupportsExit)
			{
				_ajaxProtocol.LogMessage("SecuritySystem : The command Exit is not supported");
				return;
			}

			_ajaxProtocol.SendKeypadExit();
		}

		public bool SupportsHome => true;

		public void Home()
		{
			if (!Initialized)
			{
				return;
			}

			if (!SupportsHome)
			{
				_ajaxProtocol.LogMessage("SecuritySystem : The command Home is not supported");
				return;
			}

			_ajaxProtocol.SendKeypadHome();
		}

		public bool SupportsMenu => true;

		public void Menu()
		{
			if (!Initialized)
			{
				return;
			}

			if (!SupportsMenu)
			{
				_ajaxProtocol.LogMessage("SecuritySystem : The command Menu is not supported");
				return;
			}

			_ajaxProtocol.SendKeypadMenu();
		}

		public SecuritySystemKeypadFunctionButton[] FunctionButtons { get; protected set; }

		public SecuritySystemKeypadLed[] Leds { get; protected set; }

		/// <summary>
		/// Each set raises the text event, even when the value is unchanged.
		/// </summary>
		public string StatusText
		{
			get { return _statusText; }
			set
			{
				_statusText = value;
				var args = new SecuritySystemKeypadTextChangedEventArgs
				{
					KeypadText = _statusText
				};

				SecuritysystemKeypadTextChanged?.Invoke(this, args);
			}
		}

		/// <summary>
		/// Raises the text event without storing the text, so StatusText still returns the last
		/// value assigned to it.
		/// </summary>
		public void UpdateText(string text)
		{
			var args = new SecuritySystemKeypadTextChangedEventArgs
			{
				KeypadText = text
			};
			SecuritysystemKeypadTextChanged?.Invoke(this, args);
		}

		public bool SupportsFunctionButtons => true;

		public bool SupportsLeds => true;

		public bool SupportsTextualDisplay => true;
		public event EventHandler<SecuritySystemKeypadTextChangedEventArgs> SecuritysystemKeypadTextChanged;

		/// <summary>
		/// Numbers 3, 4 and 5 are night-mode actions that are translated before they reach the
		/// protocol. Number 3 toggles on _nightMode: when it is false, 3 is sent and LED 0 lights;
		/// when it is true, 4 is sent and LED 0 clears. Number 4 always sends 3 and lights the LED,
		/// and 5 always sends 4 and clears it. The LED changes right after the send, without
		/// waiting for NightModeChange. Any other number passes through unchanged, and exceptions
		/// are printed instead of thrown.
		/// </summary>
		public void TriggerFunctionButton(int buttonNumber)
		{
			CrestronConsole.PrintLine("TriggerFunctionButton method is called for  " + buttonNumber);
			if (!Initialized)
			{
				return;
			}

			if (buttonNumber == 3)
			{
				if (_nightMode)
				{
					_ajaxProtocol.TriggerFunctionButton(4);
					SetNightModeLedOffState();
				}
				else
				{
					_ajaxProtocol.TriggerFunctionButton(3);
					SetNightModeLedOnState();
				}
			}
			else if (buttonNumber == 4)
			{
				_ajaxProtocol.TriggerFunctionButton(3);
				SetNightModeLedOnState();
			}
			else if (buttonNumber == 5)
			{
				_ajaxProtocol.TriggerFunctionButton(4);
				SetNightModeLedOffState();
			}
			else
			{
				try
				{
					_ajaxProtocol.TriggerFunctionButton(buttonNumber);
				}
				catch (Exception e)
				{
					CrestronConsole.PrintLine(string.Format("TriggerFunctionButton({0}) failed: {1}", buttonNumber, e));
				}
			}
		}

		private void FireStateChangedEvent(SecuritySystemState eventType, bool state)
		{
			var args = new SecuritySystemStateArgs
			{
				EventType = eventType,
				State = state
			};

			StateChange?.Invoke(args);
		}

		/// <summary>
		/// Only sets the state; LED 1 keeps the green color set in the constructor.
		/// </summary>
		private void SetReadyLedOnState()
		{
			Leds[1].State = new SecuritySystemKeypadIndicatorState { Index = 1, State = SecuritySystemKeypadIndicatorStateType.On };
		}

		/// <summary>
		/// Switches LED 0 to green while night mode is on; SetNightModeLedOffState restores amber,
		/// the constructor's color.
		/// </summary>
		private void SetNightModeLedOnState()
		{
			_nightMode = true;
			Leds[0].State = new SecuritySystemKeypadIndicatorState { Index = 0, State = SecuritySystemKeypadIndicatorStateType.On };
			Leds[0].Color = SecuritySystemKeypadLedColors.Green;
			StatusText = "Night Mode Enabled";
		}

		private void SetNightModeLedOffState()
		{
			_nightMode = false;
			Leds[0].State = new SecuritySystemKeypadIndicatorState { Index = 0, State = SecuritySystemKeypadIndicatorStateType.Off };
			Leds[0].Color = SecuritySystemKeypadLedColors.Amber;
			StatusText = "Night Mode Disabled";
		}

		/// <summary>
		/// Clears the status text when an immediate-security alarm becomes active; other alarm
		/// types, and alarms going inactive, leave the text as it was. The null check covers only a
		/// null argument, since the direct cast throws for an object of another type.
		/// </summary>
		private void AjaxProtocolOnAlarmChange(object changedObject)
		{
			var args = (SecuritySystemAlarmStateArgs)changedObject;
			if (args == null)
			{
				return;
			}

			if (args.State && args.Alarm.AlarmType == SecuritySystemAlarmType.ImmediateSecurity)
			{
				StatusText = "";
			}
		}

		/// <summary>
		/// The Ready LED is updated before the keypad's own StateChange fires. The status text, set
		/// last, is the enum name; for example, NotReady gives the text "NotReady".
		/// </summary>
		private void AjaxProtocolOnStateChange(object changedObject)
		{
			var args = (SecuritySystemStateArgs)changedObject;

			UpdateLedIndicator(1, args.EventType);
			FireStateChangedEvent(args.EventType, args.State);
			StatusText = args.EventType.ToString();
		}

		/// <summary>
		/// Maps ReadyToArm and ReadyToBypass to On and NotReady to Off. Any other state leaves
		/// ledState at the enum's default, which the check below treats as no change, so that state
		/// is only printed. The only caller shown always passes index 1.
		/// </summary>
		private void UpdateLedIndicator(int index, SecuritySystemState eventType)
		{
			SecuritySystemKeypadIndicatorStateType ledState = default(SecuritySystemKeypadIndicatorStateType);

			switch (eventType)
			{
				case SecuritySystemState.ReadyToArm:
				case SecuritySystemState.ReadyToBypass:
					ledState = SecuritySystemKeypadIndicatorStateType.On;
					break;

				case SecuritySystemState.NotReady:
					ledState = SecuritySystemKeypadIndicatorStateType.Off;
					break;
			}

			if (ledState == default(SecuritySystemKeypadIndicatorStateType))
			{
				CrestronConsole.PrintLine("Security system keypad : UpdateLedIndicator is called  index - {0}, event type - {1} ", index, eventType);
				return;
			}

			// A new LED object carries the wanted state into ToggleLedState, which compares it
			// with the stored LED at the same index.
			var newLed = new SecuritySystemKeypadLed(index);
			newLed.State = new SecuritySystemKeypadIndicatorState { Index = index, State = ledState };
			ToggleLedState(newLed);
		}

		private void ToggleLedState(ISecuritySystemKeypadLed newLed)
		{
			_ajaxProtocol.LogMessage("ToggleLedState method is callled for led index " + newLed.Index + "  Label : " + newLed.Label);
			// Nothing changes unless the stored state differs from the new one as compared by !=;
			// Leds must have an entry at newLed.Index.
			if (Leds != null && Leds[newLed.Index].State != newLed.State)
			{
				Leds[newLed.Index].State = newLed.State;
				// The Ready LED (index 1) follows the indicator: if it goes On, Ready goes On; if it
				// goes Off, Ready goes Off.
				if (newLed.State.State == SecuritySystemKeypadIndicatorStateType.On)
				{
					SetReadyLedOnState();
				}
				else
				{
					Leds[1].State = new SecuritySystemKeypadIndicatorState { Index = 1, State = SecuritySystemKeypadIndicatorStateType.Off };
				}
			}
		}
	}
}
