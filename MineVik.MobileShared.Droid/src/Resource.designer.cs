#pragma warning disable 1591

namespace MineVik.MobileShared.Droid {
	
	
	public partial class Resource {
		
		public partial class Id {
			
			static Id()
			{
				accessibility_action_clickable_span = 2131230731;
				accessibility_custom_action_0 = 2131230732;
				accessibility_custom_action_1 = 2131230733;
				accessibility_custom_action_10 = 2131230734;
				accessibility_custom_action_11 = 2131230735;
				accessibility_custom_action_12 = 2131230736;
				accessibility_custom_action_13 = 2131230737;
				accessibility_custom_action_14 = 2131230738;
				accessibility_custom_action_15 = 2131230739;
				accessibility_custom_action_16 = 2131230740;
				accessibility_custom_action_17 = 2131230741;
				accessibility_custom_action_18 = 2131230742;
				accessibility_custom_action_19 = 2131230743;
				accessibility_custom_action_2 = 2131230744;
				accessibility_custom_action_20 = 2131230745;
				accessibility_custom_action_21 = 2131230746;
				accessibility_custom_action_22 = 2131230747;
				accessibility_custom_action_23 = 2131230748;
				accessibility_custom_action_24 = 2131230749;
				accessibility_custom_action_25 = 2131230750;
				accessibility_custom_action_26 = 2131230751;
				accessibility_custom_action_27 = 2131230752;
				accessibility_custom_action_28 = 2131230753;
				accessibility_custom_action_29 = 2131230754;
				accessibility_custom_action_3 = 2131230755;
				accessibility_custom_action_30 = 2131230756;
				accessibility_custom_action_31 = 2131230757;
				accessibility_custom_action_4 = 2131230758;
				accessibility_custom_action_5 = 2131230759;
				accessibility_custom_action_6 = 2131230760;
				accessibility_custom_action_7 = 2131230761;
				accessibility_custom_action_8 = 2131230762;
				accessibility_custom_action_9 = 2131230763;
				action0 = 2131230764;
				actions = 2131230782;
				action_bar = 2131230765;
				action_bar_activity_content = 2131230766;
				action_bar_container = 2131230767;
				action_bar_root = 2131230768;
				action_bar_spinner = 2131230769;
				action_bar_subtitle = 2131230770;
				action_bar_title = 2131230771;
				action_container = 2131230772;
				action_context_bar = 2131230773;
				action_divider = 2131230774;
				action_image = 2131230775;
				action_menu_divider = 2131230776;
				action_menu_presenter = 2131230777;
				action_mode_bar = 2131230778;
				action_mode_bar_stub = 2131230779;
				action_mode_close_button = 2131230780;
				action_text = 2131230781;
				activity_chooser_view_content = 2131230783;
				@add = 2131230784;
				adjust_height = 2131230785;
				adjust_width = 2131230786;
				alertTitle = 2131230787;
				all = 2131230788;
				ALT = 2131230720;
				always = 2131230789;
				@async = 2131230790;
				auto = 2131230791;
				beginning = 2131230792;
				blocking = 2131230793;
				bottom = 2131230794;
				bottomtab_navarea = 2131230795;
				bottomtab_tabbar = 2131230796;
				BOTTOM_END = 2131230721;
				BOTTOM_START = 2131230722;
				browser_actions_header_text = 2131230797;
				browser_actions_menu_items = 2131230800;
				browser_actions_menu_item_icon = 2131230798;
				browser_actions_menu_item_text = 2131230799;
				browser_actions_menu_view = 2131230801;
				buttonPanel = 2131230802;
				cancel_action = 2131230803;
				cancel_button = 2131230804;
				card_view = 2131230805;
				center = 2131230806;
				center_horizontal = 2131230807;
				center_vertical = 2131230808;
				checkbox = 2131230809;
				@checked = 2131230810;
				chip = 2131230811;
				chip1 = 2131230812;
				chip2 = 2131230813;
				chip3 = 2131230814;
				chip_group = 2131230815;
				chkBox = 2131230816;
				chronometer = 2131230817;
				clear_text = 2131230818;
				clip_horizontal = 2131230819;
				clip_vertical = 2131230820;
				collapseActionView = 2131230821;
				confirm_button = 2131230822;
				container = 2131230823;
				content = 2131230824;
				contentFrame = 2131230825;
				contentPanel = 2131230826;
				ControlLayout = 2131230724;
				coordinator = 2131230827;
				CTRL = 2131230723;
				custom = 2131230828;
				customPanel = 2131230829;
				cut = 2131230830;
				dark = 2131230831;
				date_picker_actions = 2131230832;
				decor_content_parent = 2131230833;
				default_activity_button = 2131230834;
				design_bottom_sheet = 2131230835;
				design_menu_item_action_area = 2131230836;
				design_menu_item_action_area_stub = 2131230837;
				design_menu_item_text = 2131230838;
				design_navigation_view = 2131230839;
				dialog_button = 2131230840;
				disableHome = 2131230841;
				dropdown_menu = 2131230842;
				edit_query = 2131230843;
				end = 2131230844;
				end_padder = 2131230845;
				enterAlways = 2131230846;
				enterAlwaysCollapsed = 2131230847;
				exitUntilCollapsed = 2131230848;
				expanded_menu = 2131230850;
				expand_activities_button = 2131230849;
				fade = 2131230851;
				fill = 2131230852;
				filled = 2131230855;
				fill_horizontal = 2131230853;
				fill_vertical = 2131230854;
				fitToContents = 2131230856;
				@fixed = 2131230857;
				floating = 2131230858;
				flyoutcontent_appbar = 2131230859;
				forever = 2131230860;
				FUNCTION = 2131230725;
				ghost_view = 2131230861;
				ghost_view_holder = 2131230862;
				gone = 2131230863;
				gridview = 2131230864;
				group_divider = 2131230865;
				hideable = 2131230866;
				home = 2131230867;
				homeAsUp = 2131230868;
				icon = 2131230869;
				icon_group = 2131230870;
				icon_only = 2131230871;
				ifRoom = 2131230872;
				image = 2131230873;
				info = 2131230874;
				italic = 2131230875;
				item_touch_helper_previous_elevation = 2131230876;
				labeled = 2131230877;
				largeLabel = 2131230878;
				left = 2131230879;
				light = 2131230880;
				line1 = 2131230881;
				line3 = 2131230882;
				listMode = 2131230883;
				list_item = 2131230884;
				main_appbar = 2131230885;
				main_tablayout = 2131230886;
				main_toolbar = 2131230887;
				main_viewpager = 2131230888;
				masked = 2131230889;
				mediaItemImage = 2131230890;
				mediaItemTitle = 2131230891;
				media_actions = 2131230892;
				media_controller_compat_view_tag = 2131230893;
				message = 2131230894;
				META = 2131230726;
				middle = 2131230895;
				mini = 2131230896;
				month_grid = 2131230897;
				month_navigation_bar = 2131230898;
				month_navigation_fragment_toggle = 2131230899;
				month_navigation_next = 2131230900;
				month_navigation_previous = 2131230901;
				month_title = 2131230902;
				mtrl_calendar_days_of_week = 2131230904;
				mtrl_calendar_day_selector_frame = 2131230903;
				mtrl_calendar_frame = 2131230905;
				mtrl_calendar_main_pane = 2131230906;
				mtrl_calendar_months = 2131230907;
				mtrl_calendar_selection_frame = 2131230908;
				mtrl_calendar_text_input_frame = 2131230909;
				mtrl_calendar_year_selector_frame = 2131230910;
				mtrl_card_checked_layer_id = 2131230911;
				mtrl_child_content_container = 2131230912;
				mtrl_internal_children_alpha_tag = 2131230913;
				mtrl_motion_snapshot_view = 2131230914;
				mtrl_picker_fullscreen = 2131230915;
				mtrl_picker_header = 2131230916;
				mtrl_picker_header_selection_text = 2131230917;
				mtrl_picker_header_title_and_selection = 2131230918;
				mtrl_picker_header_toggle = 2131230919;
				mtrl_picker_text_input_date = 2131230920;
				mtrl_picker_text_input_range_end = 2131230921;
				mtrl_picker_text_input_range_start = 2131230922;
				mtrl_picker_title_text = 2131230923;
				multiply = 2131230924;
				navigation_header_container = 2131230925;
				never = 2131230926;
				none = 2131230928;
				normal = 2131230929;
				noScroll = 2131230927;
				notification_background = 2131230930;
				notification_main_column = 2131230931;
				notification_main_column_container = 2131230932;
				off = 2131230933;
				on = 2131230934;
				outline = 2131230935;
				parallax = 2131230936;
				parentPanel = 2131230937;
				parent_matrix = 2131230938;
				password_toggle = 2131230939;
				peekHeight = 2131230940;
				pin = 2131230941;
				progress_circular = 2131230942;
				progress_horizontal = 2131230943;
				radio = 2131230944;
				right = 2131230945;
				right_icon = 2131230946;
				right_side = 2131230947;
				rounded = 2131230948;
				row_index_key = 2131230949;
				save_non_transition_alpha = 2131230950;
				save_overlay_view = 2131230951;
				scale = 2131230952;
				screen = 2131230953;
				scroll = 2131230954;
				scrollable = 2131230958;
				scrollIndicatorDown = 2131230955;
				scrollIndicatorUp = 2131230956;
				scrollView = 2131230957;
				search_badge = 2131230959;
				search_bar = 2131230960;
				search_button = 2131230961;
				search_close_btn = 2131230962;
				search_edit_frame = 2131230963;
				search_go_btn = 2131230964;
				search_mag_icon = 2131230965;
				search_plate = 2131230966;
				search_src_text = 2131230967;
				search_voice_btn = 2131230968;
				selected = 2131230970;
				select_dialog_listview = 2131230969;
				shellcontent_appbar = 2131230971;
				shellcontent_toolbar = 2131230972;
				SHIFT = 2131230727;
				shortcut = 2131230973;
				showCustom = 2131230974;
				showHome = 2131230975;
				showTitle = 2131230976;
				skipCollapsed = 2131230977;
				slide = 2131230978;
				sliding_tabs = 2131230979;
				smallLabel = 2131230980;
				snackbar_action = 2131230981;
				snackbar_text = 2131230982;
				snap = 2131230983;
				snapMargins = 2131230984;
				spacer = 2131230985;
				split_action_bar = 2131230986;
				src_atop = 2131230987;
				src_in = 2131230988;
				src_over = 2131230989;
				standard = 2131230990;
				start = 2131230991;
				status_bar_latest_event_content = 2131230992;
				stretch = 2131230993;
				submenuarrow = 2131230994;
				submit_area = 2131230995;
				SYM = 2131230728;
				tabMode = 2131230996;
				tag_accessibility_actions = 2131230997;
				tag_accessibility_clickable_spans = 2131230998;
				tag_accessibility_heading = 2131230999;
				tag_accessibility_pane_title = 2131231000;
				tag_on_apply_window_listener = 2131231001;
				tag_on_receive_content_listener = 2131231002;
				tag_on_receive_content_mime_types = 2131231003;
				tag_screen_reader_focusable = 2131231004;
				tag_state_description = 2131231005;
				tag_transition_group = 2131231006;
				tag_unhandled_key_event_manager = 2131231007;
				tag_unhandled_key_listeners = 2131231008;
				tag_window_insets_animation_callback = 2131231009;
				test_checkbox_android_button_tint = 2131231010;
				test_checkbox_app_button_tint = 2131231011;
				test_radiobutton_android_button_tint = 2131231012;
				test_radiobutton_app_button_tint = 2131231013;
				text = 2131231014;
				text2 = 2131231015;
				textEnd = 2131231016;
				textinput_counter = 2131231022;
				textinput_error = 2131231023;
				textinput_helper_text = 2131231024;
				textinput_placeholder = 2131231025;
				textinput_prefix_text = 2131231026;
				textinput_suffix_text = 2131231027;
				textSpacerNoButtons = 2131231017;
				textSpacerNoTitle = 2131231018;
				textStart = 2131231019;
				text_input_end_icon = 2131231020;
				text_input_start_icon = 2131231021;
				time = 2131231028;
				title = 2131231029;
				titleDividerNoCustom = 2131231030;
				title_template = 2131231031;
				toolbar = 2131231032;
				top = 2131231033;
				topPanel = 2131231034;
				TOP_END = 2131230729;
				TOP_START = 2131230730;
				touch_outside = 2131231035;
				transition_current_scene = 2131231036;
				transition_layout_save = 2131231037;
				transition_position = 2131231038;
				transition_scene_layoutid_cache = 2131231039;
				transition_transform = 2131231040;
				@unchecked = 2131231041;
				uniform = 2131231042;
				unlabeled = 2131231043;
				up = 2131231044;
				useLogo = 2131231045;
				view_offset_helper = 2131231046;
				view_tree_lifecycle_owner = 2131231047;
				visible = 2131231048;
				wide = 2131231049;
				withinBounds = 2131231051;
				withText = 2131231050;
				wrap_content = 2131231052;
				zero_corner_chip = 2131231053;
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			static Integer()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
			
			// aapt resource value: 0x7f090000
			public static int abc_config_activityDefaultDur = 2131296256;
			
			// aapt resource value: 0x7f090001
			public static int abc_config_activityShortDur = 2131296257;
			
			// aapt resource value: 0x7f090002
			public static int app_bar_elevation_anim_duration = 2131296258;
			
			// aapt resource value: 0x7f090003
			public static int bottom_sheet_slide_duration = 2131296259;
			
			// aapt resource value: 0x7f090004
			public static int cancel_button_image_alpha = 2131296260;
			
			// aapt resource value: 0x7f090005
			public static int config_tooltipAnimTime = 2131296261;
			
			// aapt resource value: 0x7f090006
			public static int design_snackbar_text_max_lines = 2131296262;
			
			// aapt resource value: 0x7f090007
			public static int design_tab_indicator_anim_duration_ms = 2131296263;
			
			// aapt resource value: 0x7f090008
			public static int google_play_services_version = 2131296264;
			
			// aapt resource value: 0x7f090009
			public static int hide_password_duration = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public static int mtrl_badge_max_character_count = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public static int mtrl_btn_anim_delay_ms = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public static int mtrl_btn_anim_duration_ms = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public static int mtrl_calendar_header_orientation = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public static int mtrl_calendar_selection_text_lines = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public static int mtrl_calendar_year_selector_span = 2131296271;
			
			// aapt resource value: 0x7f090010
			public static int mtrl_card_anim_delay_ms = 2131296272;
			
			// aapt resource value: 0x7f090011
			public static int mtrl_card_anim_duration_ms = 2131296273;
			
			// aapt resource value: 0x7f090012
			public static int mtrl_chip_anim_duration = 2131296274;
			
			// aapt resource value: 0x7f090013
			public static int mtrl_tab_indicator_anim_duration_ms = 2131296275;
			
			// aapt resource value: 0x7f090014
			public static int show_password_duration = 2131296276;
			
			// aapt resource value: 0x7f090015
			public static int status_bar_notification_info_maxnum = 2131296277;
		}
		
		public class Interpolator {
			
			static Interpolator()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
			
			// aapt resource value: 0x7f0a0000
			public static int btn_checkbox_checked_mtrl_animation_interpolator_0 = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public static int btn_checkbox_checked_mtrl_animation_interpolator_1 = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public static int btn_checkbox_unchecked_mtrl_animation_interpolator_0 = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public static int btn_checkbox_unchecked_mtrl_animation_interpolator_1 = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public static int btn_radio_to_off_mtrl_animation_interpolator_0 = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public static int btn_radio_to_on_mtrl_animation_interpolator_0 = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public static int fast_out_slow_in = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public static int mtrl_fast_out_linear_in = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public static int mtrl_fast_out_slow_in = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public static int mtrl_linear = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public static int mtrl_linear_out_slow_in = 2131361802;
		}
		
		public class Layout {
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
			
			// aapt resource value: 0x7f0b0000
			public static int abc_action_bar_title_item = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public static int abc_action_bar_up_container = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public static int abc_action_menu_item_layout = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public static int abc_action_menu_layout = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public static int abc_action_mode_bar = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public static int abc_action_mode_close_item_material = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public static int abc_activity_chooser_view = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public static int abc_activity_chooser_view_list_item = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public static int abc_alert_dialog_button_bar_material = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public static int abc_alert_dialog_material = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public static int abc_alert_dialog_title_material = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public static int abc_cascading_menu_item_layout = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public static int abc_dialog_title_material = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public static int abc_expanded_menu_layout = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public static int abc_list_menu_item_checkbox = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public static int abc_list_menu_item_icon = 2131427343;
			
			// aapt resource value: 0x7f0b0010
			public static int abc_list_menu_item_layout = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public static int abc_list_menu_item_radio = 2131427345;
			
			// aapt resource value: 0x7f0b0012
			public static int abc_popup_menu_header_item_layout = 2131427346;
			
			// aapt resource value: 0x7f0b0013
			public static int abc_popup_menu_item_layout = 2131427347;
			
			// aapt resource value: 0x7f0b0014
			public static int abc_screen_content_include = 2131427348;
			
			// aapt resource value: 0x7f0b0015
			public static int abc_screen_simple = 2131427349;
			
			// aapt resource value: 0x7f0b0016
			public static int abc_screen_simple_overlay_action_mode = 2131427350;
			
			// aapt resource value: 0x7f0b0017
			public static int abc_screen_toolbar = 2131427351;
			
			// aapt resource value: 0x7f0b0018
			public static int abc_search_dropdown_item_icons_2line = 2131427352;
			
			// aapt resource value: 0x7f0b0019
			public static int abc_search_view = 2131427353;
			
			// aapt resource value: 0x7f0b001a
			public static int abc_select_dialog_material = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public static int abc_tooltip = 2131427355;
			
			// aapt resource value: 0x7f0b001c
			public static int BottomTabLayout = 2131427356;
			
			// aapt resource value: 0x7f0b001d
			public static int browser_actions_context_menu_page = 2131427357;
			
			// aapt resource value: 0x7f0b001e
			public static int browser_actions_context_menu_row = 2131427358;
			
			// aapt resource value: 0x7f0b001f
			public static int custom_dialog = 2131427359;
			
			// aapt resource value: 0x7f0b0020
			public static int design_bottom_navigation_item = 2131427360;
			
			// aapt resource value: 0x7f0b0021
			public static int design_bottom_sheet_dialog = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public static int design_layout_snackbar = 2131427362;
			
			// aapt resource value: 0x7f0b0023
			public static int design_layout_snackbar_include = 2131427363;
			
			// aapt resource value: 0x7f0b0024
			public static int design_layout_tab_icon = 2131427364;
			
			// aapt resource value: 0x7f0b0025
			public static int design_layout_tab_text = 2131427365;
			
			// aapt resource value: 0x7f0b0026
			public static int design_menu_item_action_area = 2131427366;
			
			// aapt resource value: 0x7f0b0027
			public static int design_navigation_item = 2131427367;
			
			// aapt resource value: 0x7f0b0028
			public static int design_navigation_item_header = 2131427368;
			
			// aapt resource value: 0x7f0b0029
			public static int design_navigation_item_separator = 2131427369;
			
			// aapt resource value: 0x7f0b002a
			public static int design_navigation_item_subheader = 2131427370;
			
			// aapt resource value: 0x7f0b002b
			public static int design_navigation_menu = 2131427371;
			
			// aapt resource value: 0x7f0b002c
			public static int design_navigation_menu_item = 2131427372;
			
			// aapt resource value: 0x7f0b002d
			public static int design_text_input_end_icon = 2131427373;
			
			// aapt resource value: 0x7f0b002e
			public static int design_text_input_start_icon = 2131427374;
			
			// aapt resource value: 0x7f0b002f
			public static int FallbackTabbarDoNotUse = 2131427375;
			
			// aapt resource value: 0x7f0b0030
			public static int FallbackToolbarDoNotUse = 2131427376;
			
			// aapt resource value: 0x7f0b0031
			public static int FlyoutContent = 2131427377;
			
			// aapt resource value: 0x7f0b0032
			public static int MediaGridItem = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public static int MediaGridView = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public static int mtrl_alert_dialog = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public static int mtrl_alert_dialog_actions = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public static int mtrl_alert_dialog_title = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public static int mtrl_alert_select_dialog_item = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public static int mtrl_alert_select_dialog_multichoice = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public static int mtrl_alert_select_dialog_singlechoice = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public static int mtrl_calendar_day = 2131427386;
			
			// aapt resource value: 0x7f0b003c
			public static int mtrl_calendar_days_of_week = 2131427388;
			
			// aapt resource value: 0x7f0b003b
			public static int mtrl_calendar_day_of_week = 2131427387;
			
			// aapt resource value: 0x7f0b003d
			public static int mtrl_calendar_horizontal = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public static int mtrl_calendar_month = 2131427390;
			
			// aapt resource value: 0x7f0b0041
			public static int mtrl_calendar_months = 2131427393;
			
			// aapt resource value: 0x7f0b003f
			public static int mtrl_calendar_month_labeled = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public static int mtrl_calendar_month_navigation = 2131427392;
			
			// aapt resource value: 0x7f0b0042
			public static int mtrl_calendar_vertical = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public static int mtrl_calendar_year = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public static int mtrl_layout_snackbar = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public static int mtrl_layout_snackbar_include = 2131427397;
			
			// aapt resource value: 0x7f0b0046
			public static int mtrl_picker_actions = 2131427398;
			
			// aapt resource value: 0x7f0b0047
			public static int mtrl_picker_dialog = 2131427399;
			
			// aapt resource value: 0x7f0b0048
			public static int mtrl_picker_fullscreen = 2131427400;
			
			// aapt resource value: 0x7f0b0049
			public static int mtrl_picker_header_dialog = 2131427401;
			
			// aapt resource value: 0x7f0b004a
			public static int mtrl_picker_header_fullscreen = 2131427402;
			
			// aapt resource value: 0x7f0b004b
			public static int mtrl_picker_header_selection_text = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public static int mtrl_picker_header_title_text = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public static int mtrl_picker_header_toggle = 2131427405;
			
			// aapt resource value: 0x7f0b004e
			public static int mtrl_picker_text_input_date = 2131427406;
			
			// aapt resource value: 0x7f0b004f
			public static int mtrl_picker_text_input_date_range = 2131427407;
			
			// aapt resource value: 0x7f0b0050
			public static int noBorderEditText = 2131427408;
			
			// aapt resource value: 0x7f0b0051
			public static int notification_action = 2131427409;
			
			// aapt resource value: 0x7f0b0052
			public static int notification_action_tombstone = 2131427410;
			
			// aapt resource value: 0x7f0b0053
			public static int notification_media_action = 2131427411;
			
			// aapt resource value: 0x7f0b0054
			public static int notification_media_cancel_action = 2131427412;
			
			// aapt resource value: 0x7f0b0055
			public static int notification_template_big_media = 2131427413;
			
			// aapt resource value: 0x7f0b0056
			public static int notification_template_big_media_custom = 2131427414;
			
			// aapt resource value: 0x7f0b0057
			public static int notification_template_big_media_narrow = 2131427415;
			
			// aapt resource value: 0x7f0b0058
			public static int notification_template_big_media_narrow_custom = 2131427416;
			
			// aapt resource value: 0x7f0b0059
			public static int notification_template_custom_big = 2131427417;
			
			// aapt resource value: 0x7f0b005a
			public static int notification_template_icon_group = 2131427418;
			
			// aapt resource value: 0x7f0b005b
			public static int notification_template_lines_media = 2131427419;
			
			// aapt resource value: 0x7f0b005c
			public static int notification_template_media = 2131427420;
			
			// aapt resource value: 0x7f0b005d
			public static int notification_template_media_custom = 2131427421;
			
			// aapt resource value: 0x7f0b005e
			public static int notification_template_part_chronometer = 2131427422;
			
			// aapt resource value: 0x7f0b005f
			public static int notification_template_part_time = 2131427423;
			
			// aapt resource value: 0x7f0b0060
			public static int RootLayout = 2131427424;
			
			// aapt resource value: 0x7f0b0061
			public static int rounded_edit_text = 2131427425;
			
			// aapt resource value: 0x7f0b0062
			public static int select_dialog_item_material = 2131427426;
			
			// aapt resource value: 0x7f0b0063
			public static int select_dialog_multichoice_material = 2131427427;
			
			// aapt resource value: 0x7f0b0064
			public static int select_dialog_singlechoice_material = 2131427428;
			
			// aapt resource value: 0x7f0b0065
			public static int ShellContent = 2131427429;
			
			// aapt resource value: 0x7f0b0066
			public static int support_simple_spinner_dropdown_item = 2131427430;
			
			// aapt resource value: 0x7f0b0067
			public static int Tabbar = 2131427431;
			
			// aapt resource value: 0x7f0b0068
			public static int test_action_chip = 2131427432;
			
			// aapt resource value: 0x7f0b0069
			public static int test_chip_zero_corner_radius = 2131427433;
			
			// aapt resource value: 0x7f0b006a
			public static int test_design_checkbox = 2131427434;
			
			// aapt resource value: 0x7f0b006b
			public static int test_design_radiobutton = 2131427435;
			
			// aapt resource value: 0x7f0b006c
			public static int test_reflow_chipgroup = 2131427436;
			
			// aapt resource value: 0x7f0b006d
			public static int test_toolbar = 2131427437;
			
			// aapt resource value: 0x7f0b006e
			public static int test_toolbar_custom_background = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public static int test_toolbar_elevation = 2131427439;
			
			// aapt resource value: 0x7f0b0070
			public static int test_toolbar_surface = 2131427440;
			
			// aapt resource value: 0x7f0b0075
			public static int text_view_without_line_height = 2131427445;
			
			// aapt resource value: 0x7f0b0071
			public static int text_view_with_line_height_from_appearance = 2131427441;
			
			// aapt resource value: 0x7f0b0072
			public static int text_view_with_line_height_from_layout = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public static int text_view_with_line_height_from_style = 2131427443;
			
			// aapt resource value: 0x7f0b0074
			public static int text_view_with_theme_line_height = 2131427444;
			
			// aapt resource value: 0x7f0b0076
			public static int Toolbar = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public static int zxingscanneractivitylayout = 2131427447;
			
			// aapt resource value: 0x7f0b0078
			public static int zxingscannerfragmentlayout = 2131427448;
		}
		
		public class Plurals {
			
			static Plurals()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Plurals() {
			}
			
			// aapt resource value: 0x7f0c0000
			public static int mtrl_badge_content_description = 2131492864;
		}
	}
}
#pragma warning restore 1591
