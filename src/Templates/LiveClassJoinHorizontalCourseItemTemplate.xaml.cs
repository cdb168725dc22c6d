/*
 * A list item template that raises an event carrying its bound course folder item when the attend
 * button is clicked, and holds static getter and setter pairs for the title, subtitle, start and
 * end views. Each getter returns the value and a flag that is true only when the path to the value
 * resolves. Otherwise it returns the default tuple. Each setter writes only when the same path
 * resolves and otherwise does nothing. The source methods return either the item itself or its
 * Data object.
 */
#pragma warning disable

using System;

#nullable enable
namespace LantaVia.Templates
{
	public partial class LiveClassJoinHorizontalCourseItemTemplate
	{
		/// <summary>
		/// Handlers receive the template as sender and the bound item as the event argument.
		/// </summary>
		public event EventHandler<global::LantaVia.ApiService.NetworkModels.CourseFolderItem>? AttendClicked;
		
		public LiveClassJoinHorizontalCourseItemTemplate()
		{
			// Builds the elements declared in the paired markup, so the attend button can raise
			// clicks only after this has run.
			InitializeComponent();
		}
		
		/// <summary>
		/// When BindingContext is not a CourseFolderItem, for example null before an item is bound,
		/// the click is ignored. With no subscribers, the null-conditional call does nothing.
		/// </summary>
		private void AttendButton_AttendClicked(object sender, EventArgs e)
		{
		    if (BindingContext is LantaVia.ApiService.NetworkModels.CourseFolderItem vm)
		        AttendClicked?.Invoke(this, vm);
		}
		
		
		/// <summary>
		/// Reads Data.Title. A null item or null Data gives (null, false), which lets a caller tell
		/// a missing path from a title that is itself null, which gives (null, true).
		/// </summary>
		static (global::System.String, bool) __GetValueFor_lblTitle_Text(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				return (vm1.Title, true);
			}
			return default;
		}
		
		/// <summary>
		/// Writes into the item's Data object, so any other view reading that Data sees the new
		/// title. With no Data the value is dropped.
		/// </summary>
		static void __SetValueFor_lblTitle_Text(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm, global::System.String value)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				vm1.Title = value;
				return;
			}
			return;
		}
		
		/// <summary>
		/// Hands back the item unchanged. The null-forgiving operator only silences the compiler,
		/// so a null item is still returned as null.
		/// </summary>
		static global::System.Object __GetValueFor_lblTitle_source(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? source)
		{
			return source!;
		}
		
		/// <summary>
		/// Returns the Data object that the Title value is read from.
		/// </summary>
		static global::System.Object __GetValueFor_lblTitle_source__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			return vm.Data;
		}
		
		/// <summary>
		/// Follows the same path as the title getter, so both labels read Data.Title.
		/// </summary>
		static (global::System.String, bool) __GetValueFor_lblSubtitle_Text(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				return (vm1.Title, true);
			}
			return default;
		}
		
		static void __SetValueFor_lblSubtitle_Text(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm, global::System.String value)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				vm1.Title = value;
				return;
			}
			return;
		}
		
		static global::System.Object __GetValueFor_lblSubtitle_source(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? source)
		{
			return source!;
		}
		
		static global::System.Object __GetValueFor_lblSubtitle_source__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			return vm.Data;
		}
		
		/// <summary>
		/// The value here is the whole Data object, so the flag is true whenever the item is a
		/// CourseFolderItem, even when Data is null. For example, an item with null Data gives
		/// (null, true).
		/// </summary>
		static (global::LantaVia.ApiService.NetworkModels.Data, bool) __GetValueFor_startsAtDateTime_Data(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			if (vm is global::LantaVia.ApiService.NetworkModels.CourseFolderItem vm1)
			{
				return (vm1.Data, true);
			}
			return default;
		}
		
		/// <summary>
		/// Replaces the item's Data, which every other accessor in this class reads through.
		/// </summary>
		static void __SetValueFor_startsAtDateTime_Data(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm, global::LantaVia.ApiService.NetworkModels.Data value)
		{
			if (vm is global::LantaVia.ApiService.NetworkModels.CourseFolderItem vm1)
			{
				vm1.Data = value;
				return;
			}
			return;
		}
		
		static global::System.Object __GetValueFor_startsAtDateTime_source(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? source)
		{
			return source!;
		}
		
		/// <summary>
		/// Second accessor pair for the start view, with the same behaviour as the first.
		/// </summary>
		static (global::LantaVia.ApiService.NetworkModels.Data, bool) __GetValueFor_startsAtDateTime_Data__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			if (vm is global::LantaVia.ApiService.NetworkModels.CourseFolderItem vm1)
			{
				return (vm1.Data, true);
			}
			return default;
		}
		
		static void __SetValueFor_startsAtDateTime_Data__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm, global::LantaVia.ApiService.NetworkModels.Data value)
		{
			if (vm is global::LantaVia.ApiService.NetworkModels.CourseFolderItem vm1)
			{
				vm1.Data = value;
				return;
			}
			return;
		}
		
		static global::System.Object __GetValueFor_startsAtDateTime_source__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? source)
		{
			return source!;
		}
		
		/// <summary>
		/// Gives four results. With Data present, the value is true, false or null, each with flag
		/// true. With no Data, the result is (null, false).
		/// </summary>
		static (global::System.Nullable<bool>, bool) __GetValueFor_endedAtDateTime_Is_live_class_expired(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				return (vm1.Is_live_class_expired, true);
			}
			return default;
		}
		
		/// <summary>
		/// The nullable parameter lets this store null, which clears the expired state rather than
		/// setting it false.
		/// </summary>
		static void __SetValueFor_endedAtDateTime_Is_live_class_expired(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm, global::System.Nullable<bool> value)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				vm1.Is_live_class_expired = value;
				return;
			}
			return;
		}
		
		static global::System.Object __GetValueFor_endedAtDateTime_source(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? source)
		{
			return source!;
		}
		
		static global::System.Object __GetValueFor_endedAtDateTime_source__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			return vm.Data;
		}
		
		/// <summary>
		/// Repeats the expired-flag path for a second binding on the end view.
		/// </summary>
		static (global::System.Nullable<bool>, bool) __GetValueFor_endedAtDateTime_Is_live_class_expired__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				return (vm1.Is_live_class_expired, true);
			}
			return default;
		}
		
		static void __SetValueFor_endedAtDateTime_Is_live_class_expired__1(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm, global::System.Nullable<bool> value)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				vm1.Is_live_class_expired = value;
				return;
			}
			return;
		}
		
		static global::System.Object __GetValueFor_endedAtDateTime_source__2(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? source)
		{
			return source!;
		}
		
		static global::System.Object __GetValueFor_endedAtDateTime_source__3(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			return vm.Data;
		}
		
		/// <summary>
		/// Third copy of the same path, again reading Data.Is_live_class_expired.
		/// </summary>
		static (global::System.Nullable<bool>, bool) __GetValueFor_endedAtDateTime_Is_live_class_expired__2(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				return (vm1.Is_live_class_expired, true);
			}
			return default;
		}
		
		static void __SetValueFor_endedAtDateTime_Is_live_class_expired__2(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm, global::System.Nullable<bool> value)
		{
			var vm1 = (vm as global::LantaVia.ApiService.NetworkModels.CourseFolderItem)?.Data;
			if (vm1 is not null)
			{
				vm1.Is_live_class_expired = value;
				return;
			}
			return;
		}
		
		static global::System.Object __GetValueFor_endedAtDateTime_source__4(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? source)
		{
			return source!;
		}
		
		/// <summary>
		/// Returns the Data object for the last end-view binding.
		/// </summary>
		static global::System.Object __GetValueFor_endedAtDateTime_source__5(global::LantaVia.ApiService.NetworkModels.CourseFolderItem? vm)
		{
			return vm.Data;
		}
	}
}
#pragma warning restore
