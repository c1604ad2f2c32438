/*
 * Adds the label lum_bypass to the PostgreSQL enum type operation_type_enum when applied, and
 * takes it out again when rolled back. Up and Down each make one AlterDatabase call that lists
 * every enum and extension annotation twice: once as the target state through Annotation and once
 * as the prior state through OldAnnotation. EF Core compares the two sets, and only
 * operation_type_enum has a different label list, so it is the only change. Down repeats Up with
 * that one pair of lists swapped, so running Down after Up leaves the annotations as they were
 * before this migration.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using BRITELIX.Entities.Dtos;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace BRITELIX.Entities.Migrations
{
    /// <inheritdoc />
    public partial class Migration18 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the operation_type_enum pair differs in this chain. The new list places
            // lum_bypass between lum_mono and lum_enhanced, and the old list does not have it. The
            // other eighteen enum pairs and the uuid-ossp pair are repeated unchanged because the
            // builder compares complete annotation sets. If one of them were dropped from
            // Annotation but kept in OldAnnotation, the comparison would treat that type or
            // extension as removed. mirror_use_with_enum and
            // optical_filter_supported_measurements_enum do not gain lum_bypass, so their lists
            // now differ from operation_type_enum by that one label.
            migrationBuilder.AlterDatabase()
                .Annotation("Npgsql:Enum:auto_export_delimiter_enum", "comma,tab,semicolon,space")
                .Annotation("Npgsql:Enum:auto_export_filename_parameters_enum", "timestamp,device_id,run_date,protocol_name,username")
                .Annotation("Npgsql:Enum:auto_export_format_enum", "csv,txt,json,xml,kal")
                .Annotation("Npgsql:Enum:auto_export_layout_type_enum", "standard,dataOnly")
                .Annotation("Npgsql:Enum:auto_export_type_enum", "plate,list,list_collapse")
                .Annotation("Npgsql:Enum:calculation_type_enum", "basic,blank,statistic,standard_curve")
                .Annotation("Npgsql:Enum:mirror_use_with_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:operation_type_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_bypass,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:optical_filter_origin_enum", "factory_preset,user_defined,custom")
                .Annotation("Npgsql:Enum:optical_filter_polarization_enum", "none,p,s")
                .Annotation("Npgsql:Enum:optical_filter_supported_measurements_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:plate_type_bottom_transparency_enum", "opaque,clear")
                .Annotation("Npgsql:Enum:plate_type_plate_color_enum", "black,white,light_grey,clear,other")
                .Annotation("Npgsql:Enum:plate_type_well_shape_bottom_enum", "f_bottom,v_bottom,u_bottom,c_bottom")
                .Annotation("Npgsql:Enum:plate_type_well_shape_top_enum", "round,square")
                .Annotation("Npgsql:Enum:sample_group_concentration_units_enum", "mL,µL")
                .Annotation("Npgsql:Enum:sample_group_fill_direction_enum", "rows_lrtb,rows_rltb,rows_lrbt,rows_rlbt,columns_tblr,columns_tbrl,columns_btlr,columns_btrl")
                .Annotation("Npgsql:Enum:sample_group_type_enum", "none,blank,undefined,control,standard,unknown")
                .Annotation("Npgsql:Enum:screen_screen_state_enum", "1,2,3,4,5,6")
                .Annotation("Npgsql:PostgresExtension:uuid-ossp", ",,")
                .OldAnnotation("Npgsql:Enum:auto_export_delimiter_enum", "comma,tab,semicolon,space")
                .OldAnnotation("Npgsql:Enum:auto_export_filename_parameters_enum", "timestamp,device_id,run_date,protocol_name,username")
                .OldAnnotation("Npgsql:Enum:auto_export_format_enum", "csv,txt,json,xml,kal")
                .OldAnnotation("Npgsql:Enum:auto_export_layout_type_enum", "standard,dataOnly")
                .OldAnnotation("Npgsql:Enum:auto_export_type_enum", "plate,list,list_collapse")
                .OldAnnotation("Npgsql:Enum:calculation_type_enum", "basic,blank,statistic,standard_curve")
                .OldAnnotation("Npgsql:Enum:mirror_use_with_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .OldAnnotation("Npgsql:Enum:operation_type_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .OldAnnotation("Npgsql:Enum:optical_filter_origin_enum", "factory_preset,user_defined,custom")
                .OldAnnotation("Npgsql:Enum:optical_filter_polarization_enum", "none,p,s")
                .OldAnnotation("Npgsql:Enum:optical_filter_supported_measurements_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .OldAnnotation("Npgsql:Enum:plate_type_bottom_transparency_enum", "opaque,clear")
                .OldAnnotation("Npgsql:Enum:plate_type_plate_color_enum", "black,white,light_grey,clear,other")
                .OldAnnotation("Npgsql:Enum:plate_type_well_shape_bottom_enum", "f_bottom,v_bottom,u_bottom,c_bottom")
                .OldAnnotation("Npgsql:Enum:plate_type_well_shape_top_enum", "round,square")
                .OldAnnotation("Npgsql:Enum:sample_group_concentration_units_enum", "mL,µL")
                .OldAnnotation("Npgsql:Enum:sample_group_fill_direction_enum", "rows_lrtb,rows_rltb,rows_lrbt,rows_rlbt,columns_tblr,columns_tbrl,columns_btlr,columns_btrl")
                .OldAnnotation("Npgsql:Enum:sample_group_type_enum", "none,blank,undefined,control,standard,unknown")
                .OldAnnotation("Npgsql:Enum:screen_screen_state_enum", "1,2,3,4,5,6")
                .OldAnnotation("Npgsql:PostgresExtension:uuid-ossp", ",,");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up by swapping the two operation_type_enum lists. Annotation now leaves out
            // lum_bypass and OldAnnotation contains it, so the comparison reads the label as
            // removed; every other pair stays identical and produces no change. Any later edit to
            // a list in Up must be made here too, with the Annotation and OldAnnotation sides
            // swapped, or Down will not bring back the earlier state. PostgreSQL has no statement
            // that drops a single label from an enum type, and any rows that still hold lum_bypass
            // would refer to a label that the restored type no longer lists.
            migrationBuilder.AlterDatabase()
                .Annotation("Npgsql:Enum:auto_export_delimiter_enum", "comma,tab,semicolon,space")
                .Annotation("Npgsql:Enum:auto_export_filename_parameters_enum", "timestamp,device_id,run_date,protocol_name,username")
                .Annotation("Npgsql:Enum:auto_export_format_enum", "csv,txt,json,xml,kal")
                .Annotation("Npgsql:Enum:auto_export_layout_type_enum", "standard,dataOnly")
                .Annotation("Npgsql:Enum:auto_export_type_enum", "plate,list,list_collapse")
                .Annotation("Npgsql:Enum:calculation_type_enum", "basic,blank,statistic,standard_curve")
                .Annotation("Npgsql:Enum:mirror_use_with_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:operation_type_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:optical_filter_origin_enum", "factory_preset,user_defined,custom")
                .Annotation("Npgsql:Enum:optical_filter_polarization_enum", "none,p,s")
                .Annotation("Npgsql:Enum:optical_filter_supported_measurements_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:plate_type_bottom_transparency_enum", "opaque,clear")
                .Annotation("Npgsql:Enum:plate_type_plate_color_enum", "black,white,light_grey,clear,other")
                .Annotation("Npgsql:Enum:plate_type_well_shape_bottom_enum", "f_bottom,v_bottom,u_bottom,c_bottom")
                .Annotation("Npgsql:Enum:plate_type_well_shape_top_enum", "round,square")
                .Annotation("Npgsql:Enum:sample_group_concentration_units_enum", "mL,µL")
                .Annotation("Npgsql:Enum:sample_group_fill_direction_enum", "rows_lrtb,rows_rltb,rows_lrbt,rows_rlbt,columns_tblr,columns_tbrl,columns_btlr,columns_btrl")
                .Annotation("Npgsql:Enum:sample_group_type_enum", "none,blank,undefined,control,standard,unknown")
                .Annotation("Npgsql:Enum:screen_screen_state_enum", "1,2,3,4,5,6")
                .Annotation("Npgsql:PostgresExtension:uuid-ossp", ",,")
                .OldAnnotation("Npgsql:Enum:auto_export_delimiter_enum", "comma,tab,semicolon,space")
                .OldAnnotation("Npgsql:Enum:auto_export_filename_parameters_enum", "timestamp,device_id,run_date,protocol_name,username")
                .OldAnnotation("Npgsql:Enum:auto_export_format_enum", "csv,txt,json,xml,kal")
                .OldAnnotation("Npgsql:Enum:auto_export_layout_type_enum", "standard,dataOnly")
                .OldAnnotation("Npgsql:Enum:auto_export_type_enum", "plate,list,list_collapse")
                .OldAnnotation("Npgsql:Enum:calculation_type_enum", "basic,blank,statistic,standard_curve")
                .OldAnnotation("Npgsql:Enum:mirror_use_with_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .OldAnnotation("Npgsql:Enum:operation_type_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_bypass,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .OldAnnotation("Npgsql:Enum:optical_filter_origin_enum", "factory_preset,user_defined,custom")
                .OldAnnotation("Npgsql:Enum:optical_filter_polarization_enum", "none,p,s")
                .OldAnnotation("Npgsql:Enum:optical_filter_supported_measurements_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .OldAnnotation("Npgsql:Enum:plate_type_bottom_transparency_enum", "opaque,clear")
                .OldAnnotation("Npgsql:Enum:plate_type_plate_color_enum", "black,white,light_grey,clear,other")
                .OldAnnotation("Npgsql:Enum:plate_type_well_shape_bottom_enum", "f_bottom,v_bottom,u_bottom,c_bottom")
                .OldAnnotation("Npgsql:Enum:plate_type_well_shape_top_enum", "round,square")
                .OldAnnotation("Npgsql:Enum:sample_group_concentration_units_enum", "mL,µL")
                .OldAnnotation("Npgsql:Enum:sample_group_fill_direction_enum", "rows_lrtb,rows_rltb,rows_lrbt,rows_rlbt,columns_tblr,columns_tbrl,columns_btlr,columns_btrl")
                .OldAnnotation("Npgsql:Enum:sample_group_type_enum", "none,blank,undefined,control,standard,unknown")
                .OldAnnotation("Npgsql:Enum:screen_screen_state_enum", "1,2,3,4,5,6")
                .OldAnnotation("Npgsql:PostgresExtension:uuid-ossp", ",,");
        }
    }
}
