-- Демонстрационный справочник (продукт DEMO, он в kernel.sql): регионы и их города.

insert into t_types (id, type_code, product_id, type_name, class_id, is_name_parm_form, is_partner_parm_form) values (10002, 'REGIONS', 10001, 'Регионы', 0, 0, 0);
insert into t_types (id, type_code, product_id, type_name, class_id, is_name_parm_form, is_partner_parm_form) values (10003, 'CITIES', 10001, 'Города', 0, 0, 0);
insert into t_props (id, type_id, prop_code, prop_name, table_name, field_name, field_type, field_length, field_prec, field_scale, is_unique, unique_index_no, page_no, prop_order) values (10004, 10002, 'REGION_CODE', 'Код региона', 't_demo_regions', 'region_code', 'varchar', 10, 10, 0, 1, 1, 1, 1);
insert into t_props (id, type_id, prop_code, prop_name, table_name, field_name, field_type, field_length, field_prec, field_scale, is_unique, unique_index_no, page_no, prop_order) values (10005, 10002, 'REGION_NAME', 'Наименование региона', 't_demo_regions', 'region_name', 'varchar', 100, 100, 0, 0, null, 1, 2);
insert into t_states (id, type_id, state_code, state_name, state_id, class_id) values (10006, 10002, 'ACTIVE', 'Действует', 3, 0);
insert into t_props (id, type_id, prop_code, prop_name, table_name, field_name, field_type, field_length, field_prec, field_scale, is_unique, unique_index_no, page_no, prop_order) values (10007, 10003, 'REGION_ID', 'Регион', 't_demo_cities', 'region_id', 'numeric', 9, 18, 0, 1, 1, 1, 1);
insert into t_props (id, type_id, prop_code, prop_name, table_name, field_name, field_type, field_length, field_prec, field_scale, is_unique, unique_index_no, page_no, prop_order) values (10008, 10003, 'CITY_CODE', 'Код города', 't_demo_cities', 'city_code', 'varchar', 10, 10, 0, 1, 1, 1, 2);
insert into t_props (id, type_id, prop_code, prop_name, table_name, field_name, field_type, field_length, field_prec, field_scale, is_unique, unique_index_no, page_no, prop_order) values (10009, 10003, 'CITY_NAME', 'Наименование города', 't_demo_cities', 'city_name', 'varchar', 100, 100, 0, 0, null, 1, 3);
insert into t_props (id, type_id, prop_code, prop_name, table_name, field_name, field_type, field_length, field_prec, field_scale, is_unique, unique_index_no, page_no, prop_order) values (10010, 10003, 'POPULATION', 'Население, тыс. чел.', 't_demo_cities', 'population', 'int', 4, 10, 0, 0, null, 1, 4);
insert into t_states (id, type_id, state_code, state_name, state_id, class_id) values (10011, 10003, 'ACTIVE', 'Действует', 3, 0);
insert into t_relation (t_type_id, rel_code, class_id, sid_asname, rel_order, id, s_type_id) values (10003, 'CITIES', 1, 'region_id_s', 1, 10012, 10002);
insert into t_relation (id, s_type_id, t_type_id, rel_code, class_id, prop_id, rel_order) values (10013, 10003, 10002, 'REL_REGION_ID', 4, 10007, 1);
-- методы с окнами отчётов (datawindow) из библиотеки docman.pbl (Docman2/docman.pbl)
insert into t_actions (id, type_id, action_code, action_name, class_id, dw_name, dw_lib_0, proc_name, user_define, isvisible, x, y, width, height, is_tab) values (10022, 10002, 'EDIT', 'Карточка региона', 0, 'd_regions_edit', 'docman.pbl', 'ap_demo_regions_edit', 0, 1, 0, 0, 1200, 800, 0);
insert into t_actions (id, type_id, action_code, action_name, class_id, dw_name, dw_lib_0, proc_name, user_define, isvisible, x, y, width, height, is_tab) values (10023, 10003, 'EDIT', 'Карточка города', 0, 'd_cities_edit', 'docman.pbl', 'ap_demo_cities_edit', 0, 1, 0, 0, 1200, 800, 0);

create table t_demo_regions (
	id numeric(18,0) not null primary key,
	region_code varchar(10) null,
	region_name varchar(100) null
);

create table t_demo_cities (
	id numeric(18,0) not null primary key,
	region_id numeric(18,0) null,
	city_code varchar(10) null,
	city_name varchar(100) null,
	population int null
);

insert into t_demo_regions (id, region_code, region_name) values (10014, 'MSK', 'Московская область');
insert into t_demo_cities (id, region_id, city_code, city_name, population) values (10015, 10014, 'BLG', 'Балашиха', 521);
insert into t_demo_cities (id, region_id, city_code, city_name, population) values (10016, 10014, 'PDL', 'Подольск', 312);
insert into t_demo_regions (id, region_code, region_name) values (10017, 'SPB', 'Ленинградская область');
insert into t_demo_cities (id, region_id, city_code, city_name, population) values (10018, 10017, 'GTN', 'Гатчина', 92);
insert into t_demo_regions (id, region_code, region_name) values (10019, 'NSK', 'Новосибирская область');
insert into t_demo_cities (id, region_id, city_code, city_name, population) values (10020, 10019, 'BRD', 'Бердск', 105);
insert into t_demo_cities (id, region_id, city_code, city_name, population) values (10021, 10019, 'ISK', 'Искитим', 55);

-- текст метода "Карточка региона" (сегменты по строкам, как их пишет Segments.Save): параметры и
-- тело процедуры ap_demo_regions_edit; у метода "Карточка города" текста нет
insert into t_segments (sid, seg_num, seg_text) values ('10022', 0, '@id numeric(18,0)');
insert into t_segments (sid, seg_num, seg_text) values ('10022', 1, 'as');
insert into t_segments (sid, seg_num, seg_text) values ('10022', 2, 'select id, region_code, region_name from dbo.t_demo_regions where id = @id');
