-- Tables that Socket测试工具 reads and writes (T-SQL; the SQL Server stand-in stubs/sqlserver.py runs it on SQLite too).

CREATE TABLE base_ware_location (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    upper_code nvarchar(100),
    down_code nvarchar(100),
    area nvarchar(100),
    equipment_type nvarchar(100),
    name nvarchar(200),
    logic_layer nvarchar(50),
    logic_col int,
    logic_row nvarchar(50),
    location_state nvarchar(100),
    status int,
    created_user nvarchar(100),
    created_time datetime,
    gd1 int,
    gd2 int,
    gd3 int,
    gd4 int,
    update_time datetime,
    order_num int,
    light_color nvarchar(50),
    task int,
    tpgd int,
    wireless_time datetime
);

CREATE TABLE dt_stationinfo (
    stationCode nvarchar(100) NOT NULL PRIMARY KEY,
    getStatus int,
    getLastTime datetime
);
