-- Seed rows for the sample stations of StationInfo.json (load with: python3 stubs/sqlserver.py stubs/seed.sql).

-- One row per rack; upper_code = the pallet sensor's agvAddress without "托盘光电".
INSERT INTO base_ware_location (id, upper_code, down_code, area, equipment_type, name, logic_layer, logic_col, logic_row,
    location_state, status, created_user, created_time, gd1, gd2, gd3, gd4, update_time, order_num, light_color, task, tpgd, wireless_time)
VALUES ('6F1A2B3C-0001-4000-8000-000000000001', N'ZJLK01', N'ZJLK01', N'1楼正极(立库缓存架)', N'缓存架', N'1楼正极(立库缓存架)', N'1', 1, N'1',
    N'LocationState_Empty', 1, N'admin', '2026-01-01 00:00:00.000', 0, 0, 0, 0, '2026-01-01 00:00:00.000', 1, N'green', 0, 0, '2026-01-01 00:00:00.000');
INSERT INTO base_ware_location (id, upper_code, down_code, area, equipment_type, name, logic_layer, logic_col, logic_row,
    location_state, status, created_user, created_time, gd1, gd2, gd3, gd4, update_time, order_num, light_color, task, tpgd, wireless_time)
VALUES ('6F1A2B3C-0002-4000-8000-000000000002', N'ZJGF01', N'ZJGF01', N'正极辊分下料缓存架', N'缓存架', N'正极辊分下料缓存架', N'1', 1, N'1',
    N'LocationState_Empty', 1, N'admin', '2026-01-01 00:00:00.000', 0, 0, 0, 0, '2026-01-01 00:00:00.000', 1, N'green', 0, 0, '2026-01-01 00:00:00.000');

-- One row per station detail with stationIndex below 20 (the call buttons, index 99, have none).
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZJLK01托盘光电', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZJGF01托盘光电', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZJGF01光电1', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZJGF01光电2', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZJGF01光电3', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZJGF01光电4', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZZFLM01关门到位', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZZFLM01开门到位', -1, NULL);
INSERT INTO dt_stationinfo (stationCode, getStatus, getLastTime) VALUES (N'ZZFLM01传感器', -1, NULL);
