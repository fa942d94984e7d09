/*
 * A collection of items of one kind, each added with an id and a name. Permission on an item is
 * checked by item id and action id.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Admin;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    public interface IPermissionItemCollection
    {
        Guid ItemKind { get; }
        IReadOnlyList<SecurityAction> Actions { get; }

        IReadOnlyList<Item> GetItems();
        bool HasPermission(Guid id, string actionId);
        Item Add(Guid id, string name);
        void Remove(Guid id);
    }
}
