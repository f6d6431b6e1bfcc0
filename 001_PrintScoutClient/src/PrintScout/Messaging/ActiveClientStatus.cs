/*
 * Result codes for an activation reply, including a value about deactivating the old client.
 */
using System;

namespace PrintScout.Messaging
{
    [Serializable()]
    public enum ActiveClientStatus
    {
        Success = 0,

        Fail = 1,

        QuestionDeactivateOldClient = 2
    }
}
