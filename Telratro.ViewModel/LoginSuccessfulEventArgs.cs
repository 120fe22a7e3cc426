/*
 * Empty event data type that signals a successful login.
 */
using System;
namespace Telratro.ViewModel
{
public class LoginSuccessfulEventArgs : EventArgs
{
}
}
