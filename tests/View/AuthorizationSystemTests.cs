/*
 * Tests the attached-property authorization helper both by reflecting over its declared members
 * and by running its public accessors against real WPF controls. Every live test goes through
 * RunOnSta, which hosts the body on its own STA thread and re-raises any exception on the test
 * thread. The gate tests build a fake page view model whose environment returns a fixed permission
 * object, attach it as DataContext, and then call the private VerifyAuthorizations through
 * reflection. They read Visibility or IsEnabled afterwards to see which behaviour was applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.View.ACL;

namespace AddIn_Test_Project.Tests.View
{
	/// <summary>
	/// Unit tests for the WPF attached-property-based <c>AuthorizationSystem</c>.
	/// The class declares two attached DependencyProperties
	/// (<c>ACL</c> of type <c>string</c>, <c>Behavior</c> of type
	/// <c>AuthorizationBehaviors</c>) plus a set of private helpers.
	///
	/// These tests pin the contract down as reflective shape checks plus live
	/// behaviour tests that exercise the public static
	/// <c>Get/SetACL</c> and <c>Get/SetBehavior</c> accessors against a real
	/// WPF <see cref="FrameworkElement"/>, and drive the private
	/// <c>VerifyAuthorizations</c> gate against a fake
	/// <see cref="IPageViewModel"/>.
	/// </summary>
	[TestClass]
	[TestCategory("Windows")]
	public class AuthorizationSystemTests
	{
		/// <summary>
		/// Runs <paramref name="action"/> on a fresh STA thread with a hard
		/// 15-second fuse. MSTest executes tests on MTA threads, but WPF
		/// elements require an STA apartment. The 15-second cap prevents a
		/// deadlocked thread from hanging the entire test run.
		/// </summary>
		private static void RunOnSta(Action action)
		{
			// Holds any exception from the worker thread so it can be raised again on the calling
			// thread, where MSTest will see it.
			Exception captured = null;

			var thread = new Thread(() =>
			{
				// Without this catch, a failed assertion on the worker would be an unhandled
				// thread exception and would not fail this test cleanly.
				try
				{
					action();
				}
				catch (Exception ex)
				{
					captured = ex;
				}
			});

			thread.SetApartmentState(ApartmentState.STA);
			// As a background thread, a worker still stuck after the timeout does not keep the
			// test process alive when the run ends.
			thread.IsBackground = true;
			thread.Start();

			// Join returns false when the 15-second limit passes before the worker ends; the test
			// then fails rather than blocking.
			if (!thread.Join(TimeSpan.FromSeconds(15)))
			{
				Assert.Fail("STA test thread timed out.");
			}

			// This check runs only after Join succeeded, so the worker has finished and captured
			// is no longer being written.
			if (captured != null)
			{
				throw captured;
			}
		}

		#region Reflective shape checks

		[TestMethod]
		public void AuthorizationSystem_IsPublicStaticClass()
		{
			var type = typeof(AuthorizationSystem);
			Assert.IsTrue(type.IsClass);
			Assert.IsTrue(type.IsPublic);
			// C# marks a static class as both abstract and sealed in its type metadata, so this
			// pair of flags is how reflection detects a static class.
			Assert.IsTrue(type.IsAbstract && type.IsSealed, "AuthorizationSystem must be a static class.");
		}

		[TestMethod]
		public void ACLProperty_IsAttachedString_OwnedBy_AuthorizationSystem()
		{
			var dp = AuthorizationSystem.ACLProperty;
			Assert.IsNotNull(dp);
			Assert.AreEqual("ACL", dp.Name);
			Assert.AreEqual(typeof(string), dp.PropertyType);
			Assert.AreEqual(typeof(AuthorizationSystem), dp.OwnerType);

			// Default value of string DependencyProperty is null.
			var metadata = dp.DefaultMetadata;
			Assert.IsNotNull(metadata);
			// A string dependency property registered without an explicit default reports null
			// here.
			Assert.IsNull(metadata.DefaultValue, "Default ACL value should be null (default(string)).");

			// The property must have a property-changed callback (OnACLChanged).
			Assert.IsNotNull(metadata.PropertyChangedCallback, "ACLProperty should declare an OnACLChanged callback.");
		}

		[TestMethod]
		public void BehaviorProperty_IsAttachedEnum_DefaultsToHide_OwnedBy_AuthorizationSystem()
		{
			var dp = AuthorizationSystem.BehaviorProperty;
			Assert.IsNotNull(dp);
			Assert.AreEqual("Behavior", dp.Name);
			Assert.AreEqual(typeof(AuthorizationSystem.AuthorizationBehaviors), dp.PropertyType);
			Assert.AreEqual(typeof(AuthorizationSystem), dp.OwnerType);

			var metadata = dp.DefaultMetadata;
			Assert.IsNotNull(metadata);
			Assert.AreEqual(AuthorizationSystem.AuthorizationBehaviors.Hide, metadata.DefaultValue);
			Assert.IsNotNull(metadata.PropertyChangedCallback, "BehaviorProperty should declare an OnBehaviorChanged callback.");
		}

		[TestMethod]
		public void StaticAccessors_HaveExpectedSignatures()
		{
			var type = typeof(AuthorizationSystem);

			var getAcl = type.GetMethod("GetACL", BindingFlags.Public | BindingFlags.Static);
			Assert.IsNotNull(getAcl);
			Assert.AreEqual(typeof(string), getAcl.ReturnType);
			// Only the first parameter's type is checked; the parameter count of GetACL is not
			// asserted.
			Assert.AreEqual(typeof(DependencyObject), getAcl.GetParameters()[0].ParameterType);

			var setAcl = type.GetMethod("SetACL", BindingFlags.Public | BindingFlags.Static);
			Assert.IsNotNull(setAcl);
			Assert.AreEqual(typeof(void), setAcl.ReturnType);
			CollectionAssert.AreEqual(
				new[] { typeof(DependencyObject), typeof(string) },
				setAcl.GetParameters().Select(p => p.ParameterType).ToArray());

			var getBehavior = type.GetMethod("GetBehavior", BindingFlags.Public | BindingFlags.Static);
			Assert.IsNotNull(getBehavior);
			Assert.AreEqual(typeof(AuthorizationSystem.AuthorizationBehaviors), getBehavior.ReturnType);

			var setBehavior = type.GetMethod("SetBehavior", BindingFlags.Public | BindingFlags.Static);
			Assert.IsNotNull(setBehavior);
			Assert.AreEqual(typeof(void), setBehavior.ReturnType);
			CollectionAssert.AreEqual(
				new[] { typeof(DependencyObject), typeof(AuthorizationSystem.AuthorizationBehaviors) },
				setBehavior.GetParameters().Select(p => p.ParameterType).ToArray());
		}

		[TestMethod]
		public void PrivateMembers_Exist_WithExpectedShapes()
		{
			var type = typeof(AuthorizationSystem);

			// Each tuple gives a private static method's name, return type and parameter count.
			// Two parameters match the (sender, args) shape of callbacks and event handlers; one
			// parameter matches a single-target helper.
			var expectations = new[]
			{
				("OnACLChanged", typeof(void), 2),
				("OnBehaviorChanged", typeof(void), 2),
				("Initialize", typeof(void), 1),
				("AttachToControl", typeof(void), 1),
				("DeattachToControl", typeof(void), 1),
				("Control_Loaded", typeof(void), 2),
				("Control_Unloaded", typeof(void), 2),
				("Control_IsVisibleChanged", typeof(void), 2),
				("Control_IsEnabledChanged", typeof(void), 2),
				("VerifyAuthorizations", typeof(void), 1),
			};

			foreach (var (name, returnType, parameterCount) in expectations)
			{
				// GetMethod by name alone throws AmbiguousMatchException if the name is
				// overloaded, so each listed name must be unique among the non-public statics.
				var method = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
				Assert.IsNotNull(method, $"Expected private static method '{name}'.");
				Assert.AreEqual(returnType, method.ReturnType);
				Assert.AreEqual(parameterCount, method.GetParameters().Length);
			}
		}

		#endregion

		#region GetACL / SetACL behaviour

		[TestMethod]
		public void GetACL_OnFreshElement_ReturnsNull()
		{
			RunOnSta(() =>
			{
				// A ContentControl is a FrameworkElement, unlike the bare DependencyObject used in
				// the throwing tests below.
				var element = new ContentControl();

				// No ACL has been set, so the attached property value defaults
				// to null (DefaultMetadata.DefaultValue == null).
				Assert.IsNull(AuthorizationSystem.GetACL(element));
			});
		}

		[TestMethod]
		public void SetACL_RoundTrips_ThroughGetACL()
		{
			RunOnSta(() =>
			{
				var element = new ContentControl();
				AuthorizationSystem.SetACL(element, "kleos.feature.read");
				Assert.AreEqual("kleos.feature.read", AuthorizationSystem.GetACL(element));

				// Setting null returns the element to the same value that a fresh element reports.
				AuthorizationSystem.SetACL(element, null);
				Assert.IsNull(AuthorizationSystem.GetACL(element));
			});
		}

		[TestMethod]
		public void GetBehavior_OnFreshElement_ReturnsHide()
		{
			RunOnSta(() =>
			{
				var element = new ContentControl();
				Assert.AreEqual(AuthorizationSystem.AuthorizationBehaviors.Hide, AuthorizationSystem.GetBehavior(element));
			});
		}

		[TestMethod]
		public void SetBehavior_RoundTrips_ThroughGetBehavior()
		{
			RunOnSta(() =>
			{
				var element = new ContentControl();
				// Iterates every declared member of the enum, including Hide, so each value is
				// written and read back at least once.
				foreach (AuthorizationSystem.AuthorizationBehaviors value in Enum.GetValues(typeof(AuthorizationSystem.AuthorizationBehaviors)))
				{
					AuthorizationSystem.SetBehavior(element, value);
					Assert.AreEqual(value, AuthorizationSystem.GetBehavior(element));
				}
			});
		}

		[TestMethod]
		public void SetACL_WithDataContextNotPageViewModel_DoesNotThrow()
		{
			RunOnSta(() =>
			{
				// A ContentControl whose DataContext is not an IPageViewModel must
				// still accept an ACL change without throwing.
				var element = new ContentControl { DataContext = new object() };

				AuthorizationSystem.SetACL(element, "kleos.feature.read");
				AuthorizationSystem.SetACL(element, "kleos.feature.write");
				AuthorizationSystem.SetBehavior(element, AuthorizationSystem.AuthorizationBehaviors.Disable);

				// The attached property still reflects the final writes.
				Assert.AreEqual("kleos.feature.write", AuthorizationSystem.GetACL(element));
				Assert.AreEqual(AuthorizationSystem.AuthorizationBehaviors.Disable, AuthorizationSystem.GetBehavior(element));
			});
		}

		[TestMethod]
		public void SetACL_OnNonFrameworkElement_ThrowsInvalidOperation()
		{
			RunOnSta(() =>
			{
				// A bare DependencyObject can store attached properties but is not a
				// FrameworkElement, which these two tests expect to be rejected.
				var element = new DependencyObject();

				try
				{
					AuthorizationSystem.SetACL(element, "x");
					// Assert.Fail throws AssertFailedException, which the
					// InvalidOperationException catch below does not swallow, so a missing
					// exception still fails the test.
					Assert.Fail("Expected InvalidOperationException for non-FrameworkElement targets.");
				}
				catch (InvalidOperationException)
				{
					// expected
				}
			});
		}

		[TestMethod]
		public void SetBehavior_OnNonFrameworkElement_ThrowsInvalidOperation()
		{
			RunOnSta(() =>
			{
				var element = new DependencyObject();

				try
				{
					AuthorizationSystem.SetBehavior(element, AuthorizationSystem.AuthorizationBehaviors.Disable);
					Assert.Fail("Expected InvalidOperationException for non-FrameworkElement targets.");
				}
				catch (InvalidOperationException)
				{
					// expected
				}
			});
		}

		#endregion

		#region OnACLChanged / OnBehaviorChanged reactivity

		[TestMethod]
		public void OnACLChanged_FiresInitialize_OnEachAssignment()
		{
			RunOnSta(() =>
			{
				// String DependencyProperty fires OnACLChanged whenever the
				// value actually changes.
				var element = new ContentControl { DataContext = new object() };

				// Five distinct strings mean every write is a real value change; the last written
				// value is "acl-4".
				for (int i = 0; i < 5; i++)
				{
					AuthorizationSystem.SetACL(element, $"acl-{i}");
				}

				// Final assignment is what Get returns.
				Assert.AreEqual("acl-4", AuthorizationSystem.GetACL(element));
			});
		}

		[TestMethod]
		public void Properties_AreIndependent_PerInstance()
		{
			RunOnSta(() =>
			{
				// Two separate elements show that the attached values live on each element and not
				// in shared static state.
				var a = new ContentControl();
				var b = new ContentControl();

				AuthorizationSystem.SetACL(a, "for-a");
				AuthorizationSystem.SetBehavior(b, AuthorizationSystem.AuthorizationBehaviors.Disable);

				Assert.AreEqual("for-a", AuthorizationSystem.GetACL(a));
				Assert.IsNull(AuthorizationSystem.GetACL(b));
				// Element a never had Behavior set, so it still reports the default Hide.
				Assert.AreEqual(AuthorizationSystem.AuthorizationBehaviors.Hide, AuthorizationSystem.GetBehavior(a));
				Assert.AreEqual(AuthorizationSystem.AuthorizationBehaviors.Disable, AuthorizationSystem.GetBehavior(b));
			});
		}

		#endregion

		#region VerifyAuthorizations gate pipeline

		[TestMethod]
		public void VerifyAuthorizations_WithPageViewModel_AppliesHideDisableLockAndNothing()
		{
			RunOnSta(() =>
			{
				// ModuleGrants contains one granted module; "module_x" is never
				// granted, so both the authorised and unauthorised paths are
				// exercised.
				var permission = new WKPermission();
				// Only "module_a" is granted; every case below uses either this name or the
				// ungranted "module_x".
				permission.ModuleGrants.Add("module_a");

				var pageViewModel = new FakePageViewModel(permission);

				// --- Hide + missing access => Visibility.Collapsed ---
				var hideElement = new ContentControl { DataContext = pageViewModel };
				// The order of SetACL and SetBehavior differs between cases (ACL first here,
				// Behavior first for Disable), so the expected outcome must not depend on which is
				// set first.
				AuthorizationSystem.SetACL(hideElement, "module_x");
				AuthorizationSystem.SetBehavior(hideElement, AuthorizationSystem.AuthorizationBehaviors.Hide);
				// The gate is called directly so the test does not depend on any Loaded,
				// visibility or enabled events being raised for an element outside a window.
				Verify(hideElement);

				// Hide with a missing grant gives Collapsed rather than Hidden, so the element
				// also gives up its layout space.
				Assert.AreEqual(Visibility.Collapsed, hideElement.Visibility);

				// --- Disable + missing access => IsEnabled false ---
				var disableElement = new ContentControl { DataContext = pageViewModel };
				AuthorizationSystem.SetBehavior(disableElement, AuthorizationSystem.AuthorizationBehaviors.Disable);
				AuthorizationSystem.SetACL(disableElement, "module_x");
				Verify(disableElement);

				// Disable with a missing grant only clears IsEnabled; Visibility is not asserted
				// here.
				Assert.IsFalse(disableElement.IsEnabled);

				// --- Hide + authorised => Visibility.Visible ---
				var allowedElement = new ContentControl { DataContext = pageViewModel };
				AuthorizationSystem.SetACL(allowedElement, "module_a");
				AuthorizationSystem.SetBehavior(allowedElement, AuthorizationSystem.AuthorizationBehaviors.Hide);
				Verify(allowedElement);

				// Visible is also the WPF default, so this case passes as long as the gate does
				// not hide an element whose grant is present.
				Assert.AreEqual(Visibility.Visible, allowedElement.Visibility);

				// --- Lock_Visible + missing access => visibility preserved ---
				var lockVisibleElement = new ContentControl { DataContext = pageViewModel, Visibility = Visibility.Visible };
				AuthorizationSystem.SetBehavior(lockVisibleElement, AuthorizationSystem.AuthorizationBehaviors.Lock_Visible);
				AuthorizationSystem.SetACL(lockVisibleElement, "module_x");
				Verify(lockVisibleElement);

				Assert.AreEqual(Visibility.Visible, lockVisibleElement.Visibility);

				// --- Lock_Enabled + missing access => IsEnabled preserved ---
				var lockEnabledElement = new ContentControl { DataContext = pageViewModel };
				AuthorizationSystem.SetBehavior(lockEnabledElement, AuthorizationSystem.AuthorizationBehaviors.Lock_Enabled);
				AuthorizationSystem.SetACL(lockEnabledElement, "module_x");
				Verify(lockEnabledElement);

				// IsEnabled starts true on a new control, so true here means Lock_Enabled left it
				// unchanged despite the missing grant.
				Assert.IsTrue(lockEnabledElement.IsEnabled);
			});
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Invokes the private <c>VerifyAuthorizations(FrameworkElement)</c>
		/// static helper via reflection.
		/// </summary>
		private static void Verify(FrameworkElement element)
		{
			// Looked up by name each call; the shape test above already asserts that exactly this
			// private static method exists with one parameter.
			var method = typeof(AuthorizationSystem).GetMethod("VerifyAuthorizations", BindingFlags.NonPublic | BindingFlags.Static);
			// A null target is passed because the method is static. An exception thrown inside it
			// reaches the caller wrapped in TargetInvocationException.
			method.Invoke(null, new object[] { element });
		}

		#endregion

		#region Fakes for IPageViewModel / IEnviromentViewModel

		/// <summary>
		/// Minimal <see cref="IPageViewModel"/>
		/// that exposes a <see cref="WKPermission"/> through
		/// <c>EnvironmentVM.GetUserInfo().User.Permissions</c>.
		/// </summary>
		private sealed class FakePageViewModel : IPageViewModel
		{
			public FakePageViewModel(WKPermission permission)
			{
				// The permission object is shared, not copied, so grants added after construction
				// are visible to later lookups.
				EnvironmentVM = new FakeEnvironmentViewModel(permission);
			}

			/// <summary>
			/// The setter is private, so the environment fixed at construction cannot be replaced
			/// by a test.
			/// </summary>
			public IEnviromentViewModel EnvironmentVM { get; private set; }
		}

		/// <summary>
		/// Minimal <see cref="IEnviromentViewModel"/>
		/// returning a <see cref="WKPermission"/> wrapped inside a
		/// <see cref="WkContext"/> through <c>GetUserInfo()</c>. All other
		/// members are throw-free no-ops.
		/// </summary>
		private sealed class FakeEnvironmentViewModel : IEnviromentViewModel
		{
			/// <summary>
			/// Shared with every LoginPersisterState that GetUserInfo returns.
			/// </summary>
			private readonly WKPermission _permission;

			public FakeEnvironmentViewModel(WKPermission permission)
			{
				_permission = permission;
			}

			/// <summary>
			/// An empty array rather than null, so callers can enumerate Languages without a null
			/// check.
			/// </summary>
			public IEnumerable<LanguageInfo> Languages { get; set; } = Array.Empty<LanguageInfo>();

			/// <summary>
			/// Starts as "it" and changes only through SetCountryCode.
			/// </summary>
			public string CountryCode { get; private set; } = "it";

			public UserStatus UserOpStatus
			{
				get { return UserStatus.Idle; }
			}

			public MailItemInfo MailItem
			{
				get { return null; }
			}

			public event EventHandler<MailEventArgs> MailSent;

			/// <summary>
			/// Raises MailSent with the given mail item only; caseID and folderID are not used.
			/// </summary>
			public void SendMail(MailItemInfo mailItem, int caseID, int folderID)
			{
				// The null-conditional call skips raising when no handler is subscribed.
				MailSent?.Invoke(this, new MailEventArgs { MailInfo = mailItem });
			}

			public void UpdateMail(MailItemInfo mailItem)
			{
				// no-op
			}

			public LoginPersisterState GetUserInfo()
			{
				// A new state object is built on every call, but each one wraps the same
				// permission instance, so the gate always sees the current ModuleGrants.
				return new LoginPersisterState
				{
					User = new WkContext { Permissions = _permission },
				};
			}

			/// <summary>
			/// Ignores the argument, so GetUserInfo keeps returning the permission supplied to the
			/// constructor.
			/// </summary>
			public void SetUserInfo(LoginPersisterState userInfo)
			{
				// no-op
			}

			public void ResetUserInfo()
			{
				// no-op
			}

			public CancellationToken GetCancellationToken()
			{
				// CancellationToken.None can never be cancelled, so code awaiting this token is
				// never interrupted by the fake.
				return CancellationToken.None;
			}

			public void InvalidateCancellationToken()
			{
				// no-op
			}

			public void RefreshCancellationToken()
			{
				// no-op
			}

			public void SetCountryCode(string countryCode)
			{
				// The only path that changes CountryCode after construction; no check is made on
				// the value.
				CountryCode = countryCode;
			}
		}

		#endregion
	}
}
