using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Security;
using Belreto.Lantavo.SEHAManager.Mediators;
using Xunit;

namespace Belreto.Lantavo.SEHAManager.Tests
{
    /// <summary>
    /// Rights of users, special users and special RW users on the stand-in's objects: 10 (Setup/Limits,
    /// level 1), 20 (Setup/Service, read only), 21 (level 3), 31 (P-command, level 2), 41 (hidden by -7).
    /// </summary>
    [Collection("actuator")]
    public class PermissionRuleTests
    {
        private readonly ActuatorSession session;

        public PermissionRuleTests(ActuatorSession session)
        {
            this.session = session;
        }

        [Fact]
        public void UserRightsFollowTheLevelTheFlagsAndTheHiddenElements()
        {
            // operator may write 10 (level 1) but not 21 (level 3), and may not send 31 (level 2);
            // 20 is read-only.
            session.ConnectAndLogin("operator", "op123", false);
            ActuatorSecurityManager security = Actuator.CurrentActuator.SecurityManager;
            Assert.True(security.CanWriteObject(10));
            Assert.False(security.CanWriteObject(20));
            Assert.False(security.CanWriteObject(21));
            Assert.False(security.CanSendCommand(31));
            Assert.False(security.IsFullPermissionOnObjectGranted(41));
            // -7 hides the tab Limits of the block System only, not the tab of the same name in Setup.
            Assert.True(security.IsFullPermissionOnObjectGranted(10));
            Assert.True(CommunicationMediator.Instance().CanUserChangeControlMode);
        }

        [Fact]
        public void SpecialUsersReadTheirBlocksAndOnlyRwSpecialUsersWrite()
        {
            // This special user reads only the blocks granted to it, writes nothing and may not
            // change the control mode.
            session.ConnectAndLogin("viewer", "view1", true);
            ActuatorSecurityManager security = Actuator.CurrentActuator.SecurityManager;
            Assert.True(security.CanReadObject(10));
            Assert.False(security.CanReadObject(20));
            Assert.False(security.CanWriteObject(10));
            Assert.False(CommunicationMediator.Instance().CanUserChangeControlMode);

            // Logging in again reconnects, which creates a new actuator, so the security manager
            // is fetched anew.
            session.ConnectAndLogin("service", "srv789", true);
            security = Actuator.CurrentActuator.SecurityManager;
            Assert.True(security.CanWriteObject(10));
            // Even the RW special user cannot write 21, which needs level 3.
            Assert.False(security.CanWriteObject(21));
            Assert.True(security.CanSendCommand(31));
        }
    }
}
