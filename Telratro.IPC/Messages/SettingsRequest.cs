/*
 * An empty serializable request type, with no fields or payload.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class SettingsRequest
    {
    }
}
