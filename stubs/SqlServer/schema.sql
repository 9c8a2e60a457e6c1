-- Схема базы ядра для заместителя SQL Server (stubs/SqlServer); диалект SQLite, типы - как в SQL Server.

create table t_aladdin_products (
	id numeric(18,0) not null primary key,
	product_code varchar(30) null,
	product_name varchar(100) null,
	is_actual int null
);

create table t_sites (
	id numeric(18,0) not null primary key,
	site_name varchar(100) null,
	is_local int null
);

create table t_states_list (
	id numeric(18,0) not null primary key,
	state_name varchar(100) null
);

create table t_types (
	id numeric(18,0) not null primary key,
	type_code varchar(30) null,
	product_id numeric(18,0) null,
	type_name varchar(100) null,
	class_id int null,
	name_parm varchar(255) null,
	name_parm_formula varchar(255) null,
	is_name_parm_form int null,
	partner_parm varchar(255) null,
	partner_parm_formula varchar(255) null,
	is_partner_parm_form int null,
	remark_formula varchar(255) null,
	chdate datetime null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_props (
	id numeric(18,0) not null primary key,
	type_id numeric(18,0) null,
	prop_code varchar(30) null,
	prop_name varchar(100) null,
	table_name varchar(30) null,
	field_name varchar(30) null,
	field_type varchar(30) null,
	field_length int null,
	field_prec int null,
	field_scale int null,
	ref_field_name varchar(30) null,
	ref_table_name varchar(30) null,
	disp_field_name varchar(30) null,
	is_unique int null,
	unique_index_no int null,
	field_as_name varchar(30) null,
	ref_field_as_name varchar(30) null,
	page_no int null,
	ref_where varchar(255) null,
	initial_formula varchar(255) null,
	default_gen_id numeric(18,0) null,
	init_class_id int null,
	init_order int null,
	prop_order int null,
	import_field_name varchar(30) null,
	import_type_id numeric(18,0) null,
	import_where varchar(255) null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_states (
	id numeric(18,0) not null primary key,
	type_id numeric(18,0) null,
	state_code varchar(30) null,
	state_name varchar(100) null,
	state_id numeric(18,0) null,
	class_id int null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_actions (
	id numeric(18,0) not null primary key,
	type_id numeric(18,0) null,
	action_code varchar(30) null,
	action_name varchar(100) null,
	class_id int null,
	vaction_id numeric(18,0) null,
	faction_id numeric(18,0) null,
	uo_name varchar(40) null,
	dw_name varchar(40) null,
	dw_lib_0 varchar(255) null,
	proc_name varchar(40) null,
	state_id numeric(18,0) null,
	pat_id numeric(18,0) null,
	user_define int null,
	isvisible int null,
	x int null,
	y int null,
	width int null,
	height int null,
	is_tab int null,
	external_name varchar(100) null,
	external_add_name varchar(100) null,
	naction_id numeric(18,0) null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_relation (
	id numeric(18,0) not null primary key,
	s_type_id numeric(18,0) null,
	t_type_id numeric(18,0) null,
	rel_code varchar(30) null,
	class_id int null,
	action_id numeric(18,0) null,
	prop_id numeric(18,0) null,
	sid_asname varchar(30) null,
	rel_order int null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_aliases (
	id numeric(18,0) not null primary key,
	alias_name varchar(30) null,
	doc_type_id numeric(18,0) null,
	alias_formula varchar(255) null,
	alias_comment varchar(255) null,
	alias_order_no int null,
	alias_type varchar(30) null,
	alias_type_length int null,
	alias_type_precision int null,
	alias_type_scale int null
);

create table t_state2prop (
	id numeric(18,0) not null primary key,
	state_id numeric(18,0) null,
	prop_id numeric(18,0) null,
	is_visible int null,
	is_enable int null,
	is_mandatory int null
);

create table t_state2action (
	id numeric(18,0) not null primary key,
	state_id numeric(18,0) null,
	action_id numeric(18,0) null,
	is_available int null
);

create table t_action2relation (
	id numeric(18,0) not null primary key,
	rel_id numeric(18,0) null,
	action_id numeric(18,0) null,
	where_syntax varchar(255) null,
	parent_id numeric(18,0) null,
	rel_type int null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_action2relation2props (
	id numeric(18,0) not null primary key,
	action2rel_id numeric(18,0) null,
	prop_id numeric(18,0) null,
	field_as_name varchar(30) null,
	prop_order int null
);

create table t_binds (
	id numeric(18,0) not null primary key,
	s_action_id numeric(18,0) null,
	t_action_id numeric(18,0) null,
	bind_code varchar(30) null,
	bind_order int null,
	class_id int null,
	sid_asname varchar(30) null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_calcprop (
	id numeric(18,0) not null primary key,
	action_id numeric(18,0) null,
	calc_code varchar(30) null,
	calc_name varchar(100) null,
	calc_type varchar(30) null,
	calc_length int null,
	calc_prec int null,
	calc_scale int null,
	calc_formula varchar(255) null,
	calc_comment varchar(255) null,
	calc_class_id int null,
	prop_order int null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_filter2action (
	id numeric(18,0) not null primary key,
	action_id numeric(18,0) null,
	filter_code varchar(30) null,
	filter_label varchar(100) null,
	filter_type int null,
	arg_field_code varchar(30) null,
	arg_field_type varchar(30) null,
	arg_field_length int null,
	arg_field_prec int null,
	arg_field_scale int null,
	init_order int null,
	filter_formula varchar(255) null,
	filter_formula_end varchar(255) null,
	prop_id numeric(18,0) null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_numgen (
	id numeric(18,0) not null primary key,
	generator_code varchar(30) null,
	generator_name varchar(100) null,
	generator_value numeric(9,0) null,
	state_id numeric(18,0) null
);

create table t_patterns (
	id numeric(18,0) not null primary key,
	pat_name varchar(100) null,
	product_id numeric(18,0) null,
	pat_comment varchar(255) null,
	class_id int null,
	arg_str varchar(255) null,
	arg_labels_str varchar(255) null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_patternarg (
	id numeric(18,0) not null primary key,
	arg_name varchar(30) null,
	pat_id numeric(18,0) null,
	arg_id int null,
	arg_label varchar(100) null,
	is_needed int null,
	default_value varchar(255) null,
	choose_field_name varchar(30) null,
	choose_type_id numeric(18,0) null,
	choose_action_code varchar(30) null,
	arg_comment varchar(255) null,
	crc int null,
	create_site_id numeric(18,0) null,
	create_date datetime null,
	created_by_login varchar(30) null,
	created_by_name varchar(60) null,
	edit_date datetime null,
	edited_by_login varchar(30) null,
	edited_by_name varchar(60) null,
	edit_site_id numeric(18,0) null
);

create table t_simples (
	id numeric(18,0) not null primary key,
	type_id numeric(18,0) null,
	simple_name varchar(255) null,
	simple_code varchar(30) null
);

create table t_block_simples (
	id numeric(18,0) not null primary key,
	type_id numeric(18,0) null,
	simple_name varchar(255) null,
	simple_code varchar(30) null
);

create table t_items (
	id numeric(18,0) not null primary key,
	type_id numeric(18,0) null,
	item_name varchar(255) null,
	state_id numeric(18,0) null,
	item_remark varchar(255) null
);

create table t_segments (
	sid varchar(40) not null,
	seg_num int not null,
	seg_text varchar(4000) null
);

-- счётчик идентификаторов (ap_getid)
create table t_getid (
	last_id numeric(18,0) not null
);
insert into t_getid (last_id) values (100000);
