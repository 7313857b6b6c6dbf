/*
 * Layout numbers shared by the UI: one opacity fraction, spacings, a border width, image sizes,
 * popup geometry and font sizes for each page or control. All are compile-time constants, so their
 * values are copied into the code that uses them, and changing one takes effect only where that
 * code is rebuilt.
 */
using System;

namespace MineVik.MineVik
{
    public static class Numbers
    {
        /// <summary>
        /// Opacity as a fraction from 0 to 1; 0.54 leaves a little over half visible.
        /// </summary>
        public  const float empty_opacity = 0.54f;
        /// <summary>
        /// Negative spacing of minus three, the only value below zero in this class.
        /// </summary>
        public const Int32	space_txt_detail = -3;
        public const Int32	space_image_desc = 10;
        public const Int32	prof_image_border_width = 1;
        /// <summary>
        /// Defined from the height, so list images are square at 48. C# allows this reference to a
        /// constant declared after it, and changing the height changes both.
        /// </summary>
        public const Int32	prof_list_image_width = prof_list_image_height;
        public const Int32	prof_list_image_height = 48;
        public const Int32	ham_menu_image_dimen = 48;
        public const Int32	popup_title_xoffset = 20;
        public const Int32	popup_title_yoffset = 20;
        public const Int32	popup_title_font_size = 18;
        public const Int32	popup_width_size = 300;
        public const Int32	control_header_font_size = 16;
        public const Int32	aquarium_btn_font_size = 16;
        public const Int32	hamburgermenu_server_font_size = 18;
        public const Int32	hamburgermenu_options_font_size = 18;
        public const Int32	server_page_header_font_size = 18;
        public const Int32	home_page_header_font_size = 24;
        public const Int32	login_page_sign_btn_font_size = 20;
        public const Int32	passcode_digit_btn_size =  36;
        public const Int32	passcode_digit_btn_font_size = 12;
        public const Int32	profile_option_font_size = 16;
        public const Int32	profile_name_font_size = 18;
        public const Int32	profile_bday_font_size = 10;
        public const Int32	profile_age_font_size = 10;
        public const Int32	card_label_font_size = 14;
        public const Int32	profile_header_content_font_size = 12;
        public const Int32	appoints_page_table_header_font_size = 14;
        public const Int32	balancesum_page_table_header_font_size = 14;
        public const Int32	page_no_results_font_size = 24;
        public const Int32	docs_page_breadcrumb_font_size = 14;
        public const Int32	pat_imgs_page_dropd_font_size = 16;
        public const Int32	treat_card_table_header_font_size = 12;
        public const Int32	questionnaire_question_font_size = 16;
        public const Int32	questionnaire_label_drop_down_font_size = 14;
        public const Int32	questionnaire_tooth_picker_tooth_size =  30;
    }
}
