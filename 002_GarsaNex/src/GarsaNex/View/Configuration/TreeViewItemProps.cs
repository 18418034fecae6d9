/*
 * Registers three attached boolean properties, IsRootLevel, IsSkipStep and IsConditionStep, owned
 * by this static class. Each property has a static Get/Set pair that reads or writes its value on
 * any DependencyObject, so markup can set or bind it on elements such as tree view items.
 */
using System.Windows;

namespace GarsaNex.View.Configuration
{
	/// <summary>
	/// Provide dependency properties only used on the UI.
	/// </summary>
	public static class TreeViewItemProps
	{
		/// <summary>
		/// UIPropertyMetadata(false) makes any element that never sets this property read false.
		/// </summary>
		public static readonly DependencyProperty IsRootLevelProperty =
			DependencyProperty.RegisterAttached(
				"IsRootLevel",
				typeof(bool),
				typeof(TreeViewItemProps),
				new UIPropertyMetadata(false)
		);

		/// <summary>
		/// The unboxing cast holds because the property is registered with typeof(bool) and a bool
		/// default.
		/// </summary>
		public static bool GetIsRootLevel(DependencyObject obj) => (bool)(obj as DependencyObject).GetValue(IsRootLevelProperty);

		public static void SetIsRootLevel(DependencyObject obj, bool value) => (obj as DependencyObject).SetValue(IsRootLevelProperty, value);


		public static readonly DependencyProperty IsSkipStepProperty =
			DependencyProperty.RegisterAttached(
				"IsSkipStep",
				typeof(bool),
				typeof(TreeViewItemProps),
				new UIPropertyMetadata(false)
		);

		public static bool GetIsSkipStep(DependencyObject obj) => (bool)(obj as DependencyObject).GetValue(IsSkipStepProperty);

		public static void SetIsSkipStep(DependencyObject obj, bool value) => (obj as DependencyObject).SetValue(IsSkipStepProperty, value);


		public static readonly DependencyProperty IsConditionStepProperty =
			DependencyProperty.RegisterAttached(
				"IsConditionStep",
				typeof(bool),
				typeof(TreeViewItemProps),
				new UIPropertyMetadata(false)
		);

		public static bool GetIsConditionStep(DependencyObject obj) => (bool)(obj as DependencyObject).GetValue(IsConditionStepProperty);

		public static void SetIsConditionStep(DependencyObject obj, bool value) => (obj as DependencyObject).SetValue(IsConditionStepProperty, value);

	}

}
