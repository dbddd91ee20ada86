/*
 * Holds display data for one organization: name, client and parent client Guids, parent name, user
 * counts and a lock flag.
 */
using System;

namespace IPO_SO
{
    /// <summary>
    /// View Model: глобальный идентификатор организации.
    /// </summary>
    sealed class IpoOrgVm : BaseViewModel
    {
        public IpoOrgVm(int id) : base(id) { }

        public string Name { get; set; }

        public Guid ClientId { get; set; }

        public Guid ParentClientId { get; set; }

        public string ParentName { get; set; }

        public int UsersTotal { get; set; }

        public bool LockFlag { get; set; }

        public string UsersUsed { get; set; }

        /// <summary>
        /// Lists that show the object directly display its Name.
        /// </summary>
        public override string ToString() { return Name; }
    }
}
