-- Скрипт перед записью города (настройка DOCMAN\SCRIPT\BEFORE, тип CITIES : DEMO).
-- Вместо %КОД_СВОЙСТВА% подставляется значение свойства записываемого документа.
-- Журнал загрузки городов; таблица журнала создаётся при первом запуске.
if not exists (select * from dbo.sysobjects where id = object_id('dbo.t_demo_cities_log') and type = 'U')
	create table dbo.t_demo_cities_log (city_code varchar(10) null, city_name varchar(100) null, population int null, event_name varchar(10) null)
insert dbo.t_demo_cities_log (city_code, city_name, population, event_name)
values (%CITY_CODE%, %CITY_NAME%, %POPULATION%, 'before')
