/*
 * Checks the signed-in user against the loaded licence and against deletion, and locks the
 * application into the user settings mode when a check fails. CheckFoo clears ForceChangeMode and
 * DatabaseLogic.glockL, then opens an admin connection to run the checks. An expired licence, a
 * mismatch between unlocked organizations and licensed clients, or too many active users under any
 * parent client each call GoFoo2 and end the check. Otherwise a user marked deleted who is not the
 * database owner is also locked. IsFoo runs only the deleted-user query, against a given
 * connection string, and changes no state.
 */
using EdExtensions;
using IPO_SO_Picks;
using IPO_SO_Shared;
using IPO_SO_Persistent;
using System;
using System.Linq;

namespace IPO_SO {
    public sealed class FooChecher {
        public static bool ForceChangeMode = false;
        public static void CheckFoo() {
            ForceChangeMode = false;
            if (DatabaseLogic.CurrentUserId <= 0) return;

            // Clears the lock left by an earlier failed check. Because this comes after the
            // user-id return, it stays set when nobody is signed in.
            DatabaseLogic.glockL = false;

            bool hell = false;

            using (var context = DCC.Get(DatabaseLogic.GetCurrentConnectionAsAdmin())) {
                context.DisableProxiesAndLazyLoading();

                var flagForceSwitchToChangeMode = false;

                // With no licence or no Pelf loaded, every licence check is skipped and only the
                // deleted-user check runs.
                if (LicManager.AL?.Pelf != null) {
                    if (LicManager.AL.Pelf.Expired < DateTime.Now) {
                        flagForceSwitchToChangeMode = true;
                        EdMessa.ShowWarning("Срок действия лицензии закончился.", "Внимание");
                    }
                    else {
                        var foo1Array = context.DB_Organizations.Where(x => x.LockFlag == false).Select(x => new { x.SoClientId, x.ParentClientId }).ToArray();
                        var foo2Array = LicManager.AL.Pelf.Items.Select(x => new { x.clientId, x.parentClientId, x.usersCount }).ToArray();

                        // The SoClientId values of unlocked organizations must match the licence's
                        // clientId values as IsListsEquals judges them. Any difference blocks
                        // work.
                        if (!foo1Array.Select(x => x.SoClientId).ToArray().IsListsEquals(foo2Array.Select(x => x.clientId).ToArray())) {
                            flagForceSwitchToChangeMode = true;
                            EdMessa.ShowWarning("Количество подключенных к ИПО_СО организаций не соответствует текущей лицензии. Продолжение работы с ИПО_СО невозможно. Обратитесь к системному технологу организации.", "Внимание");
                        }
                        else {
                            var foo3Array = context.DB_IpoUsers.Where(x => x.IsDeleted == false).Select(x => new { x.Id, x.OwnerOrg.ParentClientId }).ToArray();
                            // Licence items are summed per parent client. For example, items with
                            // 5 and 3 users under one parent allow 8 non-deleted users whose
                            // organization has that parent, and 9 triggers the block. Parents that
                            // appear only among users are not checked.
                            var foo4Grouped = foo2Array.GroupBy(x => x.parentClientId);
                            foreach (var foo2Item in foo4Grouped) {
                                var licUsers = foo2Item.Sum(x => x.usersCount);
                                var foo3Count = foo3Array.Where(x => x.ParentClientId == foo2Item.Key).Count();
                                if (foo3Count > licUsers) {
                                    flagForceSwitchToChangeMode = true;
                                    EdMessa.ShowWarning("Количество подключенных к ИПО_СО активных пользователей не соответствует текущей лицензии. Продолжение работы с ИПО_СО невозможно. Обратитесь к системному технологу организации.", "Внимание");
                                    // Stops at the first parent over its limit, so only one
                                    // warning is shown.
                                    break;
                                }
                            }
                        }
                    }
                }


                // A licence failure returns before the deleted-user check and leaves
                // ForceChangeMode false.
                if (flagForceSwitchToChangeMode) {
                    GoFoo2();
                    return;
                }

                hell = context.DB_IpoUsers
                    .Where(e => e.Id == DatabaseLogic.CurrentUserId && e.IsDeleted)
                    .Select(e => e.Id)
                    .Any();
            }
            if (hell) {
                // A deleted user who owns the database keeps working. Anyone else is flagged with
                // ForceChangeMode and locked.
                if (!DatabaseLogic.CurrentUserIsDbOwner) {
                    ForceChangeMode = true;
                    EdMessa.ShowWarning("Ошибка при подключении к базе данных ИПО СО: пользователь " + DatabaseLogic.CurrentUser?.Login + " удален. Обратитесь к системному технологу организации.", "Внимание");
                    GoFoo2();
                }
            }
        }
        private static void GoFoo2() {
            // The lock flag is set before the modes are refreshed and the user settings mode is
            // opened.
            DatabaseLogic.glockL = true;

            MyMainWindow.Instance?._vm.UpdateModesByUserRights();
            MyMainWindow.Instance.ShowMode(MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ);
        }

        /// <summary>
        /// Returns false when nobody is signed in. Otherwise it returns whether the current user is
        /// marked deleted in the database reached by cstr.
        /// </summary>
        public static bool IsFoo(string cstr) {
            if (DatabaseLogic.CurrentUserId <= 0) return false;

            bool ret = false;
            using (IpoContext context = DCC.Get(cstr)) {
                context.DisableProxiesAndLazyLoading();

                ret = context.DB_IpoUsers
                    .Where(e => e.Id == DatabaseLogic.CurrentUserId && e.IsDeleted)
                    .Select(e => e.Id)
                    .Any();
            }

            return ret;
        }
    }
}
