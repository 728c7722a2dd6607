using System;

namespace Portals.Models.ManageForm
{
    public interface IManageTypeForm : IDisposable
    {
        /// <summary>
        /// Sends the meeting's survey to one of its participants again (id of the meeting participant).
        /// </summary>
        bool ReSend(int id, bool isWrapUp);
    }
}
