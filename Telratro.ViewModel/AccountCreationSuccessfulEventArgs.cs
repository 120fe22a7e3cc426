/*
 * Empty event data type that signals a successful account creation.
 */
using System;
namespace Telratro.ViewModel
{
public class AccountCreationSuccessfulEventArgs : EventArgs
{
}
}
