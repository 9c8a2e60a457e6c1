-- Скрипт после записи города (настройка DOCMAN\SCRIPT\AFTER, тип CITIES : DEMO).
-- Отметка в журнале загрузки городов, который ведёт скрипт cities_before.sql.
insert dbo.t_demo_cities_log (city_code, city_name, population, event_name)
values (%CITY_CODE%, %CITY_NAME%, %POPULATION%, 'after')
